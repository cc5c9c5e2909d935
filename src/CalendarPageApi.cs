/*
 * Passes a calendar page request to the calendar's CalendarView, doing nothing for a missing
 * calendar or a first day below 1.
 */
using SuperFantasyKingdom.UI;
using UnityEngine;

namespace VisitorCalendar;

public static class CalendarPageApi
{
    public static void SetPage(UICalendar? calendar, int firstDay, GameObject? controls)
    {
        if (calendar && firstDay > 0 && calendar!.TryGetComponent<CalendarView>(out var view))
            view.SetPage(firstDay, controls);
    }
}
