/*
 * Names the input actions that open the calendar and close it by keyboard, and allows advertising
 * the shortcut only when all four conditions favour it.
 */
namespace VisitorCalendar;

internal static class CalendarShortcut
{
    internal const string OpenAction = "Game/Calendar";
    internal const string KeyboardBackAction = "Overlay/Calendar";

    internal static bool CanAdvertise(
        bool dayButtonEnabled,
        bool worldInteractable,
        bool cheats,
        bool leftControl)
    {
        return dayButtonEnabled && worldInteractable && !cheats && !leftControl;
    }
}
