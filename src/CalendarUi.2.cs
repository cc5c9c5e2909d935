/*
 * Helpers that build the calendar's interface in code and look up the on-screen name of an input
 * binding. Callers first create a sized, positioned RectTransform, then add a flat colour image or
 * an auto-sizing centred label to it. Binding text comes back empty whenever the action, its
 * binding for the current scheme or its path is missing, so labels fall back to plain text.
 */
using System.Linq;
using SuperFantasyKingdom;
using SuperFantasyKingdom.UI;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace VisitorCalendar;

internal static class CalendarUi
{
    /// <summary>
    /// Shared palette: Panel is the near-opaque dark backdrop for the details panel and the badge,
    /// Gold colours headings and cell markers, and Mint marks claimed visits.
    /// </summary>
    internal static readonly Color Panel = new(0.11f, 0.13f, 0.17f, .97f);
    internal static readonly Color Gold = new(1f, .85f, .48f);
    internal static readonly Color Mint = new(.63f, .94f, .67f);

    internal static RectTransform Rect(Transform parent, string name, Vector2 size, Vector2 position)
    {
        var rect = new GameObject(name, typeof(RectTransform)).transform as RectTransform;
        // Passing false keeps local values, so the sizeDelta and anchoredPosition set below are
        // measured in the parent's space.
        rect.SetParent(parent, false);
        rect.sizeDelta = size;
        rect.anchoredPosition = position;
        return rect;
    }

    internal static Image Image(RectTransform rect, Color color, bool raycast = false)
    {
        var image = rect.gameObject.AddComponent<Image>();
        image.color = color;
        // Raycasting is off by default so decorative images do not swallow clicks; backdrops and
        // buttons pass true.
        image.raycastTarget = raycast;
        return image;
    }

    internal static TextMeshProUGUI Label(RectTransform rect, TMP_FontAsset font, float size)
    {
        var text = rect.gameObject.AddComponent<TextMeshProUGUI>();
        if (font != null) text.font = font;
        text.fontSize = size;
        text.enableAutoSizing = true;
        // Auto-sizing can shrink text to 72% of the requested size but never enlarges it; for
        // example, 15 may drop to about 10.8.
        text.fontSizeMin = size * .72f;
        text.fontSizeMax = size;
        text.alignment = TextAlignmentOptions.Center;
        text.raycastTarget = false;
        return text;
    }

    internal static string Binding(string actionPath)
    {
        var input = GamepadManager.Instance?.GetPlayerInput();
        var action = input?.actions.FindAction(actionPath, false);
        if (action is not { enabled: true }) return "";

        // The binding is chosen for the player's current control scheme, so keyboard and gamepad
        // users each see their own control.
        var bindingIndex = action.GetBindingIndex(input.currentControlScheme);
        if (bindingIndex < 0) return "";
        var path = action.bindings[bindingIndex].effectivePath;
        if (string.IsNullOrEmpty(path)) return "";
        if (path.StartsWith("*"))
        {
            // Grouped actions keep their logical binding; show the hardware currently active.
            foreach (var control in action.controls)
            {
                // Only controls on devices paired with this player input qualify; if none match,
                // the generic display string below is used.
                if (input.devices.Contains(control.device))
                    return control.shortDisplayName ?? control.displayName;
            }
        }
        return action.GetBindingDisplayString(bindingIndex);
    }

    internal static string WithBinding(string action, string label)
    {
        var binding = Binding(action);
        // For example, a binding shown as K turns "Calendar" into "Calendar  [K]", with two spaces
        // before the bracket.
        return string.IsNullOrEmpty(binding) ? label : label + "  [" + binding + "]";
    }
}
