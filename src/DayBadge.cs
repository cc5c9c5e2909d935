/*
 * Adds a small calendar badge under the in-game day display. A left click on it opens the
 * calendar, and it can list today's visible visitors. Attach builds the badge according to the
 * badge density preference. LateUpdate moves it down so it stays clear of the food dropdown.
 * Update polls game state and rebuilds the content only when a text key built from the prompt,
 * portraits, statuses and titles changes. That check is throttled to every 0.75 seconds, except
 * that a change in shortcut visibility bypasses the throttle.
 */
using System.Collections.Generic;
using HarmonyLib;
using SuperFantasyKingdom;
using SuperFantasyKingdom.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace VisitorCalendar;

internal sealed class DayBadge
    : MonoBehaviour, IPointerClickHandler
{
    /// <summary>
    /// Accessor for GameInputManager's calendarButton field, whose interactable state decides
    /// whether the shortcut is advertised.
    /// </summary>
    private static readonly AccessTools.FieldRef<GameInputManager, Button>
        NativeCalendarButton =
            AccessTools.FieldRefAccess<GameInputManager, Button>("calendarButton");
    private RectTransform panel;
    private TMP_FontAsset font;
    /// <summary>
    /// Reused buffer for GetWorldCorners, so LateUpdate allocates nothing per frame.
    /// </summary>
    private readonly Vector3[] corners = new Vector3[4];
    /// <summary>
    /// Looked up once in Attach; when it is not found, LateUpdate does nothing.
    /// </summary>
    private RectTransform foodDropdown;

    internal static void Attach(Transform day)
    {
        // With the Hidden preference, no badge is created.
        if (Plugin.Preferences.Badge == BadgeDensity.Hidden) return;
        var badge = CalendarUi.Rect(day, "Visitor Calendar", new Vector2(122f, 25f), Vector2.zero);
        badge.pivot = new Vector2(1f, 1f);
        // By default the badge hangs from the parent's bottom-right corner, 2 units below it.
        // Under a UIClockButtonDay it hangs from the bottom-left instead, with its right edge 8
        // units left of that corner.
        badge.anchorMax = badge.anchorMin = new Vector2(1f, 0f);
        badge.anchoredPosition = new Vector2(0f, -2f);
        if (day.GetComponent<UIClockButtonDay>() != null)
        {
            badge.anchorMax = badge.anchorMin = Vector2.zero;
            badge.anchoredPosition = new Vector2(-8f, -2f);
        }
        var control = badge.gameObject.AddComponent<DayBadge>();
        control.panel = badge;
        control.mapInput = Object.FindObjectOfType<GameInputManager>();
        // Climbs the ancestors and stops at the first one that has the food dropdown at this path.
        for (var parent = day.parent; parent != null && control.foodDropdown == null; parent = parent.parent)
            control.foodDropdown = parent.Find("HeaderNEW/PanelFood/Dropwdown") as RectTransform;
        control.font = day.GetComponentInChildren<TextMeshProUGUI>(true)?.font;
        CalendarUi.Image(badge, CalendarUi.Panel, true);
    }

    private void LateUpdate()
    {
        if (foodDropdown == null) return;
        var menu = (RectTransform)panel.parent;
        var offset = panel.anchoredPosition;
        // -2 is the resting offset; the dropdown can only push the badge lower.
        var y = -2f;
        if (foodDropdown.gameObject.activeInHierarchy)
        {
            panel.GetWorldCorners(corners);
            var left = menu.InverseTransformPoint(corners[0]).x;
            var right = menu.InverseTransformPoint(corners[2]).x;
            foodDropdown.GetWorldCorners(corners);
            var dropdown0 = menu.InverseTransformPoint(corners[0]);
            var dropdown2 = menu.InverseTransformPoint(corners[2]);
            // When the open dropdown overlaps the badge horizontally, the badge's top moves 6
            // units below the dropdown's bottom edge. For example, a dropdown bottom 40 units
            // under the menu's bottom gives y = -46.
            if (dropdown0.x < right && dropdown2.x > left)
                y = Mathf.Min(y, dropdown0.y - menu.rect.yMin - 6f);
        }
        // The position is written only when it changes, so the layout is not dirtied every frame.
        if (!Mathf.Approximately(offset.y, y))
            panel.anchoredPosition = new Vector2(offset.x, y);
    }

    /// <summary>
    /// While missing, this is searched for again at most once per refresh interval.
    /// </summary>
    private GameInputManager mapInput;
    private string lastKey;
    private float refresh;
    private bool shortcutVisible;

    private void Update()
    {
        // Nothing runs until a game is loaded, is not unloading, and every manager used below
        // exists.
        if (GameManager.Instance == null || !GameManager.Instance.IsGameLoaded() ||
            GameManager.Instance.IsUnloading() ||
            DialogueManager.Instance == null || DaytimeManager.Instance == null || WorldManager.Instance == null) return;
        if (!mapInput && Time.unscaledTime >= refresh)
            mapInput = Object.FindObjectOfType<GameInputManager>();
        var nativeButton = mapInput ? NativeCalendarButton.Invoke(mapInput) : null;
        var shortcutVisible = CalendarShortcut.CanAdvertise(
            nativeButton != null && nativeButton.IsInteractable(),
            UIManager.Instance.IsWorldInteractable(),
            UIManager.Instance.CheatsEnabled(),
            Input.GetKey(KeyCode.LeftControl));
        // Within 0.75 seconds of the last refresh, only a change in shortcut visibility lets the
        // rebuild check run.
        if (Time.unscaledTime < refresh && this.shortcutVisible == shortcutVisible) return;
        refresh = Time.unscaledTime + .75f;
        this.shortcutVisible = shortcutVisible;
        var schedule = Visitors.Read();
        var visits = Plugin.Preferences.VisibleVisitors(schedule, schedule.Today);
        var prompt = shortcutVisible ? CalendarUi.WithBinding(CalendarShortcut.OpenAction, "Calendar")
            : "Calendar";
        // Compact shows the count in place of the rows, and ButtonOnly only the launcher.
        if (Plugin.Preferences.Badge == BadgeDensity.Compact) prompt += "  ·  " + visits.Count;
        if (Plugin.Preferences.Badge != BadgeDensity.Full) visits.Clear();
        var key = prompt;
        foreach (var visit in visits)
        {
            var sprite = Visitors.Portrait(visit);
            // The key covers everything Redraw draws, so when text, portraits and statuses are
            // unchanged, the rows are not rebuilt.
            key += "|" + visit + ":" + (sprite != null ? sprite.GetInstanceID() : 0) +
                ":" + schedule.Status(schedule.Today, visit, VisitState.IsClaimed(visit)) +
                ":" + Visitors.Title(visit);
        }
        if (key == lastKey) return;
        lastKey = key;
        Redraw(visits, prompt, schedule);
    }

    private void Redraw(List<Actors> visits, string prompt, Schedule schedule)
    {
        // Children are deactivated first because Destroy only takes effect at the end of the
        // frame, so old rows do not show alongside new ones.
        foreach (Transform child in panel)
        {
            child.gameObject.SetActive(false);
            Object.Destroy(child.gameObject);
        }
        // Width is 126 with the prompt alone and 158 with rows; height is 22 plus 31 per row, so
        // two visitors give 84.
        var width = visits.Count == 0 ? 126 : 158;
        panel.sizeDelta = new Vector2(width, 22 + visits.Count * 31);
        CalendarUi.Label(Row("Calendar", 0, width - 4, 20, 0), font, 15f).text = prompt;
        for (var index = 0; index < visits.Count; index++)
        {
            var visit = visits[index];
            var top = 22 + index * 31;
            var icon = CalendarUi.Image(Row("Portrait", 4, 28, 28, top), Color.white);
            icon.sprite = Visitors.Portrait(visit);
            icon.enabled = icon.sprite != null;
            icon.preserveAspect = true;
            var claimed = VisitState.IsClaimed(visit);
            var text = CalendarUi.Label(Row("Appointment", 36, width - 38, 30, top), font, 15f);
            text.alignment = TextAlignmentOptions.Left;
            text.text = Visitors.Title(visit) + "\n" + schedule.Status(schedule.Today, visit, claimed);
            if (claimed) text.color = CalendarUi.Mint;
        }
    }

    private RectTransform Row(string name, int x, int width, int height, int top)
    {
        var rect = CalendarUi.Rect(panel, name, new Vector2(width, height), Vector2.zero);
        // Rows are anchored and pivoted top-left, placed x units in and top units down.
        rect.pivot = rect.anchorMax = rect.anchorMin = new Vector2(0f, 1f);
        rect.anchoredPosition = new Vector2(x, -top);
        return rect;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Only left clicks count, and only while the world is interactable and no overlay is open.
        if (eventData.button != PointerEventData.InputButton.Left ||
            !UIManager.Instance.IsWorldInteractable()) return;
        if (OverlayManager.Instance.IsOpen()) return;
        var button = transform.parent.GetComponent<Button>();
        if (button != null && !button.IsInteractable()) return;
        // The parent day button, when present and interactable, gets focus before the calendar
        // opens.
        if (button != null) Plugin.Focus(button.gameObject);
        OverlayManager.Instance.OpenCalendar();
    }
}
