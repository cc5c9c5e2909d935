/*
 * Reads a caravan visit object by reflection and classifies it. A null visit, or one without a
 * non-negative int kingdom, is Unavailable. A non-empty string selected field means Claimed.
 * Otherwise, declined equal to true means Declined, and anything else means Pending.
 */
using System.Reflection;

namespace VisitorCalendar;

internal static class CaravanReplay
{
    internal static CaravanDecision Read(object visit)
    {
        if (visit == null) return CaravanDecision.Unavailable;
        var type = visit.GetType();
        var kingdom = type.GetField("kingdom")?.GetValue(visit);
        if (kingdom is not int or < 0) return CaravanDecision.Unavailable;

        var field = type.GetField("selected");
        if (field?.FieldType != typeof(string)) return CaravanDecision.Unavailable;
        if (!string.IsNullOrEmpty((string)field.GetValue(visit))) return CaravanDecision.Claimed;

        var declined = type.GetField("declined")?.GetValue(visit);
        return Equals(declined, true) ? CaravanDecision.Declined : CaravanDecision.Pending;
    }
}
