/*
 * Builds the calendar's interface pieces in code and reads controller bindings for button hints.
 * Rect, Image and Label add a GameObject or component under a parent, and the border, rim and
 * appointment helpers are built from them. Binding, WithBinding and PagingHint look up actions on
 * the player input from GamepadManager. They return text, a glyph or nothing when the action,
 * binding or scheme is unavailable.
 */
using System;
using System.Linq;
using SuperFantasyKingdom;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.DualShock;
using UnityEngine.UI;

namespace VisitorCalendar;

internal static class CalendarUi
{
    internal static readonly Color Panel = new Color(0.11f, 0.13f, 0.17f, 0.97f);
    internal static readonly Color Gold = new Color(1f, 0.85f, 0.48f);
    internal static readonly Color Mint = new Color(0.63f, 0.94f, 0.67f);
    internal static readonly Color Plum = new Color(0.15f, 0.11f, 0.18f);
    internal static readonly Color Copper = new Color(0.57f, 0.38f, 0.28f);
    internal static readonly Color BackRed = new Color(0.43f, 0.1f, 0.07f);

    /// <summary>
    /// Edge surfaces draw only an outline and are left out of raycasts, so they do not catch
    /// clicks.
    /// </summary>
    internal static FooterGraphic FooterSurface(RectTransform rect, Color color, bool edge = false)
    {
        var surface = rect.gameObject.AddComponent<FooterGraphic>();
        surface.Edge = edge;
        surface.color = color;
        surface.raycastTarget = !edge;
        return surface;
    }

    /// <summary>
    /// Stretches a rim over the whole control and shrinks it on every side by inset.
    /// </summary>
    internal static RectTransform ControlRim(RectTransform control, string name, Color color, float inset = 0f)
    {
        var rim = Rect(control, name, Vector2.zero, Vector2.zero);
        rim.anchorMin = Vector2.zero;
        rim.anchorMax = Vector2.one;
        SetControlRimInset(rim, inset);
        FooterSurface(rim, color, true);
        return rim;
    }

    internal static void SetControlRimInset(RectTransform rim, float inset)
    {
        rim.offsetMin = Vector2.one * inset;
        // Negating offsetMin pulls the top-right corner in by the same amount: inset 2 gives
        // offsets (2,2) and (-2,-2).
        rim.offsetMax = -rim.offsetMin;
    }

    internal static RectTransform Border(RectTransform parent, string name, float inset = 0f, float width = 1f, Color color = default)
    {
        var border = Rect(parent, name, Vector2.zero, Vector2.zero);
        border.anchorMin = Vector2.zero;
        border.anchorMax = Vector2.one;
        border.offsetMin = Vector2.one * inset;
        border.offsetMax = -border.offsetMin;
        // Each edge is anchored along one whole side with zero length delta, and its pivot sits on
        // the outer side so the width grows inward.
        Edge(Vector2.zero, Vector2.right, new Vector2(0f, width), new Vector2(0.5f, 0f));
        Edge(Vector2.up, Vector2.one, new Vector2(0f, width), new Vector2(0.5f, 1f));
        Edge(Vector2.zero, Vector2.up, new Vector2(width, 0f), new Vector2(0f, 0.5f));
        Edge(Vector2.right, Vector2.one, new Vector2(width, 0f), new Vector2(1f, 0.5f));
        return border;

        void Edge(Vector2 min, Vector2 max, Vector2 size, Vector2 pivot)
        {
            var edge = Rect(border, "Edge", size, Vector2.zero);
            edge.anchorMin = min;
            edge.anchorMax = max;
            edge.pivot = pivot;
            Image(edge, color);
        }
    }

    internal static Image AppointmentArt(RectTransform rect, Sprite sprite, bool deliveryDeadline = false)
    {
        var art = Image(rect, Color.white);
        art.sprite = sprite;
        art.preserveAspect = true;
        art.enabled = sprite != null;
        // Without a sprite the art image stays disabled and a gold placeholder is drawn as child
        // rects sized from the rect: a stroke above a dot for delivery deadlines, otherwise a
        // square rotated 45 degrees.
        if (sprite == null)
        {
            if (deliveryDeadline)
            {
                // For a 40 by 40 rect the stroke is 10 by 19.2 and raised 6, and the dot is 10 by
                // 10 and lowered 10.8.
                Image(Rect(rect, "Stroke", rect.sizeDelta * new Vector2(0.25f, 0.48f), Vector2.up * (rect.sizeDelta.y * 0.15f)), Gold);
                Image(Rect(rect, "Dot", rect.sizeDelta * 0.25f, Vector2.down * (rect.sizeDelta.y * 0.27f)), Gold);
                return art;
            }
            var diamond = Rect(rect, "Appointment", rect.sizeDelta * 0.3f, Vector2.zero);
            diamond.localRotation = Quaternion.Euler(0f, 0f, 45f);
            Image(diamond, Gold);
        }
        return art;
    }

    internal static Color VisitColor(string status)
    {
        // Only the exact status Forecast is gold; any status containing Claimed is mint, and
        // everything else is white.
        if (status == "Forecast") return Gold;
        return status.Contains("Claimed") ? Mint : Color.white;
    }

    internal static RectTransform Rect(Transform parent, string name, Vector2 size, Vector2 position = default)
    {
        var rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        rect.SetParent(parent, false);
        rect.sizeDelta = size;
        rect.anchoredPosition = position;
        return rect;
    }

    internal static Image Image(RectTransform rect, Color color, bool raycast = false)
    {
        var image = rect.gameObject.AddComponent<Image>();
        image.color = color;
        image.raycastTarget = raycast;
        return image;
    }

    internal static TextMeshProUGUI Label(RectTransform rect, TMP_FontAsset font, float size)
    {
        var label = rect.gameObject.AddComponent<TextMeshProUGUI>();
        if (font != null) label.font = font;
        label.fontSize = size;
        label.enableAutoSizing = true;
        // Auto-sizing fits text within 72 to 100 percent of size, for example 14.4 to 20 for size
        // 20.
        label.fontSizeMin = size * 0.72f;
        label.fontSizeMax = size;
        label.alignment = TextAlignmentOptions.Center;
        label.raycastTarget = false;
        return label;
    }

    internal static string Binding(string actionPath)
    {
        var input = GamepadManager.Instance?.GetPlayerInput();
        // An empty string means no hint: the player input, the action, a binding for the current
        // scheme or its path is missing, or the action is disabled.
        if (input?.actions.FindAction(actionPath, false) is not { enabled: true } action) return "";
        var bindingIndex = action.GetBindingIndex(input!.currentControlScheme, null);
        if (bindingIndex < 0) return "";
        var effectivePath = action.bindings[bindingIndex].effectivePath;
        if (string.IsNullOrEmpty(effectivePath)) return "";
        // A path starting with a wildcard names no single control, so the first of the action's
        // controls on a device the player owns supplies the name.
        if (effectivePath.StartsWith("*"))
            foreach (var control in action.controls)
                if (input.devices.Contains(control.device)) return control.shortDisplayName ?? control.displayName;
        return action.GetBindingDisplayString(bindingIndex);
    }

    internal static string WithBinding(string action, string label)
    {
        var binding = Binding(action);
        // Example: label Calendar with binding X gives "Calendar  [X]"; with no binding the bare
        // label is returned.
        return string.IsNullOrEmpty(binding) ? label : $"{label}  [{binding}]";
    }

    internal static InputAction? PagingHint(string actionName, GamepadManager pad, Image glyph, TMP_Text key)
    {
        var input = pad.GetPlayerInput();
        var action = input?.actions.FindAction(actionName, false);
        if (action is { enabled: true } && !string.IsNullOrEmpty(input!.currentControlScheme))
            foreach (var control in action.controls)
            {
                if (!input.devices.Contains(control.device)) continue;
                var bindingIndex = action.GetBindingIndexForControl(control);
                if (bindingIndex < 0) continue;
                var binding = action.bindings[bindingIndex];
                // Bindings with no groups match any scheme; otherwise the current scheme must be
                // listed, ignoring case.
                if (!string.IsNullOrEmpty(binding.groups) &&
                    !binding.groups.Split(';').Contains(input.currentControlScheme, StringComparer.OrdinalIgnoreCase))
                    continue;
                // Parsed as DualShock OR (Gamepad with a plain Gamepad layout or one derived from
                // XInputController); other devices get the binding text instead of a prompt
                // sprite.
                var gamepadGlyph = control.device is DualShockGamepad || control.device is Gamepad &&
                    (control.device.layout == "Gamepad" || InputSystem.IsFirstLayoutBasedOnSecond(control.device.layout, "XInputController"));
                glyph.sprite = gamepadGlyph ? pad.GetButtonPrompt(binding.effectivePath, false) : null;
                glyph.enabled = glyph.sprite != null;
                key.text = glyph.enabled ? "" : action.GetBindingDisplayString(bindingIndex);
                // The glyph's parent is shown for the first matching control, which ends the
                // search; if none match it is hidden and null is returned.
                glyph.transform.parent.gameObject.SetActive(true);
                return action;
            }
        glyph.transform.parent.gameObject.SetActive(false);
        return null;
    }
}
