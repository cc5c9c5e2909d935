/*
 * Collects up to two reminders for the calendar: a contract delivery deadline and a prepaid
 * commission delivery, each read through a delegate the caller supplies. Each read runs in its own
 * try block, so an exception in one is passed to warn and the other still runs. A null preferences
 * object shows both kinds.
 */
using System;
using System.Collections.Generic;

namespace VisitorCalendar;

internal sealed class CalendarNotice
{
    internal readonly int? Day;
    internal readonly string Title;
    internal readonly string Detail;
    internal readonly bool IsCommission;

    CalendarNotice(int? day, string title, string detail, bool commission = false)
    {
        Day = day;
        Title = title;
        Detail = detail;
        IsCommission = commission;
    }

    internal static List<CalendarNotice> Read(Schedule schedule, ReadContract contract, ReadCommission commission, Action<Exception> warn, CalendarPreferences? preferences = null)
    {
        var notices = new List<CalendarNotice>(2);
        try
        {
            // Deadlines outside today through the schedule's last day, inclusive, are dropped.
            if ((preferences?.ShowContractDeadlines ?? true) && contract is not null &&
                contract(out var name, out var quantity, out var item, out var dueDay) &&
                dueDay >= schedule.Today && dueDay <= schedule.LastDay)
                notices.Add(new CalendarNotice(dueDay, "Delivery Due", $"{name} · {quantity} {item}"));
        }
        catch (Exception ex)
        {
            warn(ex);
        }
        try
        {
            if ((preferences?.ShowPrepaidCommissions ?? true) && commission is not null && commission(out var day))
            {
                // A commission for any other day is shown on the next caravan day instead, or
                // undated when NextCaravan has no value.
                if (day == schedule.Today)
                    notices.Add(new CalendarNotice(day, "Commission Delivery", "Prepaid item commission", true));
                else
                {
                    var nextCaravan = schedule.NextCaravan();
                    notices.Add(nextCaravan.HasValue
                        ? new CalendarNotice(nextCaravan, "Commission Forecast", "Prepaid order · Next scheduled item caravan", true)
                        : new CalendarNotice(null, "Next Caravan", "Prepaid commission · Date unknown", true));
                }
            }
        }
        catch (Exception ex)
        {
            warn(ex);
        }
        return notices;
    }
}
