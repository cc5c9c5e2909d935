using UnityEngine;
using UnityEngine.EventSystems;

namespace VisitorCalendar;

/// <summary>
/// Reports pointer enter and exit on a day cell or footer button to its view; Actionable marks
/// cells that can carry the focus rim.
/// </summary>
internal sealed class CalendarPointer : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    internal CalendarView View;
    internal bool Actionable;

    public void OnPointerEnter(PointerEventData eventData) => View?.Pointer(this, true);
    public void OnPointerExit(PointerEventData eventData) => View?.Pointer(this, false);
}
