/*
 * Extends a calendar grid. Bind attaches to 28 day cells plus a final-day cell, draws visitor
 * portraits on days with appointments, and wires clicks on those days to an inspection panel.
 * Hovering fills a tooltip with the day title, a boss note and each visitor's status. Inspecting
 * hides the grid and shows a lazily built details panel that pages through the day's visitors and
 * returns through Back. LateUpdate keeps controller focus on today's cell or on Back. Frame stamps
 * stop the key press that opened the calendar, or a Back press, from also closing the overlay in
 * the same frame.
 */
using System.Collections.Generic;
using SuperFantasyKingdom;
using SuperFantasyKingdom.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace VisitorCalendar;

internal sealed class CalendarView : MonoBehaviour
{
    /// <summary>
    /// Maps day number to its cell button, with 29 for the final-day cell; only cells that carry a
    /// Button are added.
    /// </summary>
    private readonly Dictionary<int, Button> days = new();
    private Schedule schedule;
    private LocalizedString boss;
    private LocalizedString dayTitle;
    private Transform grid;
    /// <summary>
    /// The separate final-day container, hidden together with the grid while a day is inspected.
    /// </summary>
    private GameObject last;
    private TMP_FontAsset font;
    private RectTransform details;
    private Image portrait;
    private TextMeshProUGUI heading;
    private TextMeshProUGUI nameLabel;
    private TextMeshProUGUI status;
    private Button back;
    private Button previous;
    private Button next;
    /// <summary>
    /// Day shown in the details panel; Back returns focus to this day's cell.
    /// </summary>
    private int inspected;
    /// <summary>
    /// Position within choices; Display wraps it at both ends.
    /// </summary>
    private int index;
    private List<Actors> choices;
    /// <summary>
    /// Remembers whether the final-day container was visible before inspecting, so Back restores
    /// that state instead of forcing it on.
    /// </summary>
    private bool lastWasVisible;
    /// <summary>
    /// Frame in which Back handled input; -1 means none yet. KeyboardToggle ignores that frame so
    /// one press cannot both leave the details panel and close the overlay.
    /// </summary>
    private int consumedFrame = -1;
    /// <summary>
    /// Frame of the last SelectToday; KeyboardToggle ignores it so the opening press does not close
    /// the calendar again.
    /// </summary>
    private int openedFrame;
    /// <summary>
    /// Set on open and cleared only after LateUpdate manages to focus today's cell.
    /// </summary>
    private bool initialFocusPending;

    internal void Bind(Transform cells, GameObject finalDay, LocalizedString bossTitle, LocalizedString title)
    {
        // Only the first Bind takes effect; repeating it would add portraits and listeners twice,
        // and Dictionary.Add in BindDay would throw on a day that is already present.
        if (grid != null) return;
        grid = cells;
        last = finalDay;
        dayTitle = title;
        boss = bossTitle;
        // The schedule is read once here and reused by every later hover and inspect.
        schedule = Visitors.Read();
        // At most 28 children become days 1 to 28; a grid with fewer children binds only those.
        for (var index = 0; index < Mathf.Min(28, cells.childCount); index++)
            BindDay(index + 1, cells.GetChild(index));
        // The final day is the first child of the separate final cell and is numbered 29.
        if (last.transform.childCount > 0) BindDay(29, last.transform.GetChild(0));
        SelectToday();
    }

    private void BindDay(int day, Transform cell)
    {
        var button = cell.GetComponent<Button>();
        if (button == null) return;
        days.Add(day, button);
        // The font is taken from the first cell that has a Day label and is reused for every label
        // this view creates later.
        if (font == null) font = cell.Find("Day")?.GetComponent<TextMeshProUGUI>()?.font;
        var visits = schedule.ForDay(day);
        var market = cell.Find("Image");
        // The existing Image child is hidden on regular days; day 29 keeps it.
        if (market != null && day < 29) market.gameObject.SetActive(false);
        // Days without visitors get no portraits and no click listener.
        if (visits.Count == 0) return;

        var icons = CalendarUi.Rect(cell, "Visitor portraits", new Vector2(44f, 24f), new Vector2(0f, -6f));
        // At most three icons are drawn, and integer division fits them into the 44-unit strip:
        // one visitor gives spacing 24, two give 22, three give 14.
        var columns = Mathf.Min(visits.Count, 3);
        var spacing = Mathf.Min(24, 44 / columns);
        for (var index = 0; index < columns; index++)
        {
            var icon = CalendarUi.Rect(
                icons,
                visits[index].ToString(),
                new Vector2(spacing, spacing),
                new Vector2((index - (columns - 1) / 2f) * spacing, 0f));
            var sprite = Visitors.Portrait(visits[index]);
            // Schedule.CellMarker returns text to show in this slot instead of the portrait, or
            // null to use the sprite.
            var marker = Schedule.CellMarker(sprite != null, index, visits.Count);
            if (marker != null)
            {
                var text = CalendarUi.Label(icon, font, spacing);
                text.text = marker;
                text.color = CalendarUi.Gold;
            }
            else
            {
                var image = CalendarUi.Image(icon, Color.white);
                image.sprite = sprite;
                image.preserveAspect = true;
            }
        }
        button.onClick.AddListener(() => Inspect(day));
    }

    internal void SelectToday()
    {
        // Stamping the frame and raising the pending flag lets LateUpdate keep trying to focus
        // today if the cell is not active yet.
        openedFrame = Time.frameCount;
        initialFocusPending = true;
        if (days.TryGetValue(schedule.Today, out var cell) && cell.isActiveAndEnabled)
        {
            Plugin.Focus(cell.gameObject);
            Hover(schedule.Today);
        }
    }

    internal void KeyboardToggle()
    {
        // Skip the frame the calendar opened and the frame Back consumed, so a single key press is
        // not handled twice.
        if (openedFrame == Time.frameCount || consumedFrame == Time.frameCount) return;
        // Closing here is limited to keyboard use; while a gamepad is in use the method does
        // nothing.
        if (GamepadManager.Instance.IsGamepadInUse()) return;
        var close = GamepadManager.Instance.GetPlayerInput()?.actions
            .FindAction(CalendarShortcut.KeyboardBackAction, false);
        if (close != null && close.WasPerformedThisFrame())
            OverlayManager.Instance.Cancel(true);
    }

    private void LateUpdate()
    {
        var selected = EventSystem.current?.currentSelectedGameObject;
        // Focus is reasserted while the opening focus is pending, when nothing is selected, or
        // when the selection is still what Plugin reports as the previous focus.
        if (initialFocusPending || selected == null || Plugin.IsPreviousFocus(selected))
        {
            if (grid != null && OverlayManager.Instance.IsCalendarOpen() &&
                days.TryGetValue(schedule.Today, out var month))
            {
                // With details open, focus goes to Back; otherwise it goes to today's cell, and
                // the pending flag clears only once that cell could take focus.
                if (details != null && details.gameObject.activeInHierarchy)
                    Plugin.Focus(back.gameObject);
                else if (month.isActiveAndEnabled && month.IsInteractable())
                {
                    Plugin.Focus(month.gameObject);
                    initialFocusPending = false;
                }
                // Returning here skips the GamepadManager mirroring below for this frame.
                return;
            }
        }
        var active = GamepadManager.Instance.GetGameObjectToSelect();
        // A selection inside this view is copied to GamepadManager so that its selected object
        // matches the EventSystem's.
        if (selected != null && selected.transform.IsChildOf(transform) && active != selected)
            GamepadManager.Instance.SetGameObjectToSelect(selected, true);
    }

    internal bool Hover(int day)
    {
        // Returns false for days that were never bound.
        if (!days.ContainsKey(day)) return false;
        // While the details panel is open, the tooltip is left as it is but the hover still counts
        // as handled.
        if (details != null && details.gameObject.activeSelf) return true;
        var message = dayTitle.GetLocalizedString(day.ToString());
        // Days 7, 14, 21 and 28 get the boss line; day 29 never does.
        if (day <= 28 && day % 7 == 0) message += "\n" + boss.GetLocalizedString();
        var visits = schedule.ForDay(day);
        if (visits.Count == 0) message += "\nNo Known Appointments";
        else
        {
            foreach (var visit in visits)
            {
                message += "\n" + Visitors.Title(visit);
                message += "  ·  " + schedule.Status(
                    day,
                    visit,
                        day == schedule.Today && VisitState.IsClaimed(visit));
            }
            message += "\nSelect day to inspect";
        }

        var rect = (RectTransform)grid;
        // The tooltip first aims 16 units left of the grid's vertical middle. If that point's x is
        // below 200 times the UI scaling, it moves to 16 units below the grid's horizontal centre
        // and anchors downward.
        var position = rect.TransformPoint(new Vector3(rect.rect.xMin - 16f, rect.rect.center.y));
        var tooltip = TooltipManager.Instance;
        tooltip.StopFollowMouse();
        if (position.x >= 200f * SettingsManager.Instance.GetUIScaling())
            tooltip.SetAnchor(TooltipManager.AnchorPresets.RIGHT);
        else
        {
            tooltip.SetAnchor(TooltipManager.AnchorPresets.DOWN);
            position = rect.TransformPoint(new Vector3(rect.rect.center.x, rect.rect.yMin - 16f));
        }
        tooltip.Display(message, position, followMouse: false);
        return true;
    }

    private void Inspect(int day)
    {
        choices = schedule.ForDay(day);
        // A day without visitors leaves the grid showing.
        if (choices.Count == 0) return;
        inspected = day;
        index = 0;
        // The details panel is built on the first inspect and reused afterwards.
        if (details == null) CreateDetails();
        lastWasVisible = last.activeSelf;
        grid.gameObject.SetActive(false);
        last.SetActive(false);
        details.gameObject.SetActive(true);
        // Hover stops updating while details are open, so any tooltip still showing is hidden
        // here.
        TooltipManager.Instance.Hide();
        Display();
        Plugin.Focus(back.gameObject);
    }

    private void CreateDetails()
    {
        var size = (RectTransform)grid;
        // The panel copies the grid's anchors, pivot, size and position, and its LayoutElement
        // requests the grid's rect size, so it takes the grid's place while the grid is inactive.
        details = CalendarUi.Rect(grid.parent, "Appointment", size.sizeDelta, size.anchoredPosition);
        details.anchorMin = size.anchorMin;
        details.anchorMax = size.anchorMax;
        details.pivot = size.pivot;
        details.anchoredPosition = size.anchoredPosition;
        var layout = details.gameObject.AddComponent<LayoutElement>();
        layout.preferredWidth = size.rect.width;
        layout.preferredHeight = size.rect.height;
        CalendarUi.Image(details, CalendarUi.Panel, true);
        // Children stack on the centre line: heading at y 82, portrait 28, name -22, status -53,
        // and the buttons on a row at -93 with x at -122, 0 and 122.
        heading = Text("Day", 82f, 24);
        portrait = CalendarUi.Image(CalendarUi.Rect(details, "Portrait", new Vector2(66f, 66f), new Vector2(0f, 28f)), Color.white);
        portrait.preserveAspect = true;
        nameLabel = Text("Visitor", -22f, 24);
        status = Text("Status", -53f, 18);
        // Previous and Next only step the index; Display wraps it into range.
        previous = Control("Previous", -122f, () => { index--; Display(); });
        back = Control("Back", 0f, () => Back());
        next = Control("Next", 122f, () => { index++; Display(); });
    }

    private TextMeshProUGUI Text(string name, float y, int size)
    {
        return CalendarUi.Label(CalendarUi.Rect(details, name, new Vector2(404f, 35f), new Vector2(0f, y)), font, size);
    }

    private Button Control(string title, float x, UnityEngine.Events.UnityAction action)
    {
        var rect = CalendarUi.Rect(details, title, new Vector2(104f, 34f), new Vector2(x, -93f));
        var image = CalendarUi.Image(rect, Color.white, true);
        var button = rect.gameObject.AddComponent<Button>();
        button.targetGraphic = image;
        var colors = button.colors;
        colors.normalColor = new Color(.22f, .26f, .32f);
        var selected = new Color(.40f, .45f, .53f);
        colors.highlightedColor = selected;
        colors.selectedColor = selected;
        button.colors = colors;
        CalendarUi.Label(CalendarUi.Rect(rect, "Label", rect.sizeDelta, Vector2.zero), font, 17).text = title;
        button.onClick.AddListener(action);
        return button;
    }

    private void Display()
    {
        // Wrap-around: with three visitors, stepping back from 0 gives 2 and stepping past 2 gives
        // 0.
        if (index < 0) index = choices.Count - 1;
        if (index >= choices.Count) index = 0;
        var visit = choices[index];
        heading.text = dayTitle.GetLocalizedString(inspected.ToString()) +
                       (choices.Count > 1 ? "  ·  " + (index + 1) + "/" + choices.Count : "");
        heading.color = CalendarUi.Gold;
        portrait.sprite = Visitors.Portrait(visit);
        // The image is disabled when there is no portrait, so no blank white box is drawn.
        portrait.enabled = portrait.sprite != null;
        nameLabel.text = Visitors.Title(visit);
        var claimed = inspected == schedule.Today && VisitState.IsClaimed(visit);
        status.text = schedule.Status(inspected, visit, claimed);
        status.color = claimed ? CalendarUi.Mint : Color.white;
        previous.gameObject.SetActive(choices.Count > 1);
        next.gameObject.SetActive(choices.Count > 1);
        // Navigation is relinked after Previous and Next are shown or hidden, because Link checks
        // which neighbours are active.
        Link(back, previous, next);
        Link(previous, next, back);
        Link(next, back, previous);
    }

    private static void Link(Button button, Button left, Button right)
    {
        var navigation = new Navigation { mode = Navigation.Mode.Explicit };
        // A hidden neighbour is replaced by the button itself, so with one visitor left and right
        // on Back stay on Back.
        navigation.selectOnLeft = left.gameObject.activeSelf ? left : button;
        navigation.selectOnRight = right.gameObject.activeSelf ? right : button;
        var lower = button;
        Selectable upper = button;
        // Up and down point back to the button itself, which keeps focus inside the button row.
        navigation.selectOnDown = lower;
        navigation.selectOnUp = upper;
        button.navigation = navigation;
    }

    internal bool Back()
    {
        // A second call in the same frame reports the press as handled without acting again.
        if (consumedFrame == Time.frameCount) return true;
        // Returns false when there is no open details panel to leave.
        if (details == null || !details.gameObject.activeSelf) return false;
        consumedFrame = Time.frameCount;
        details.gameObject.SetActive(false);
        grid.gameObject.SetActive(true);
        last.SetActive(lastWasVisible);
        // Focus returns to the cell of the day that was inspected.
        Plugin.Focus(days[inspected].gameObject);
        return true;
    }
}
