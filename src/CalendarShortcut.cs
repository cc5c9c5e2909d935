/*
 * Names the input action paths the calendar uses and allows advertising the open shortcut only
 * with the day button enabled, the world interactable, cheats off and leftControl false.
 */
namespace VisitorCalendar;

internal static class CalendarShortcut
{
    internal const string OpenAction = "Game/Calendar";
    internal const string KeyboardBackAction = "Overlay/Calendar";
    internal const string PreviousAction = "Overlay/Left";
    internal const string NextAction = "Overlay/Right";

    internal static bool CanAdvertise(bool dayButtonEnabled, bool worldInteractable, bool cheats, bool leftControl) =>
        dayButtonEnabled && worldInteractable && !cheats && !leftControl;
}
