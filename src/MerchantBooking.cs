/*
 * Reads, by reflection on another plugin object, the firstVisit value booked for a given run. It
 * returns null for challenge or daily-caravan runs, for a missing plugin or run id, when the
 * plugin's RunId differs, or when the run's choice is not Merchant. Otherwise it returns
 * firstVisit when that field holds an int.
 */
using System.Reflection;

namespace VisitorCalendar;

internal static class MerchantBooking
{
    internal static int? FirstVisit(object plugin, string runId, bool challenge, bool dailyCaravan)
    {
        if (challenge || dailyCaravan || plugin == null || string.IsNullOrEmpty(runId)) return null;
        var type = plugin.GetType();
        var current = type.GetField("RunId", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.GetValue(plugin);
        if (!Equals(current, runId)) return null;
        var run = type.GetField("Run", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.GetValue(plugin);
        if (run == null || run.GetType().GetField("choice", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.GetValue(run)?.ToString() != "Merchant")
            return null;
        return run.GetType().GetField("firstVisit", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.GetValue(run) as int?;
    }
}
