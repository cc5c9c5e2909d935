// Stand-in for Unity's UI, EventSystems, TextMeshPro, Localization and Input System packages:
// the members the plug-in calls, holding their values so a run can read what was drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class VertexHelper
    {
        readonly List<Vector3> vertices = new();
        public int triangles;
        public int currentVertCount => vertices.Count;
        public void Clear() { vertices.Clear(); triangles = 0; }
        /// <summary>
        /// Keeps only each vertex's position, drops color and uv, and AddTriangle just counts,
        /// unlike Unity's VertexHelper, which stores colors, UVs and triangle indices.
        /// </summary>
        public void AddVert(Vector3 position, Color32 color, Vector4 uv) => vertices.Add(position);
        public void AddTriangle(int a, int b, int c) => triangles++;
    }

    public abstract class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public Rect GetPixelAdjustedRect() => ((RectTransform)transform).rect;
        protected virtual void OnPopulateMesh(VertexHelper mesh) { }
        public VertexHelper Rebuild() { var mesh = new VertexHelper(); OnPopulateMesh(mesh); return mesh; }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        public bool preserveAspect;
    }

    public class LayoutElement : MonoBehaviour { public float preferredWidth, preferredHeight; }

    public struct ColorBlock { public Color normalColor, highlightedColor, pressedColor, selectedColor; }

    public struct Navigation
    {
        public enum Mode { None, Explicit }
        public Mode mode;
        public Selectable selectOnLeft, selectOnRight, selectOnUp, selectOnDown;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public Graphic targetGraphic;
        public ColorBlock colors;
        public Navigation navigation;
        /// <summary>
        /// Returns the field alone, unlike Unity, where a parent CanvasGroup that blocks
        /// interaction also makes this false.
        /// </summary>
        public bool IsInteractable() => interactable;
    }

    public class Button : Selectable
    {
        public UnityEvent onClick { get; } = new();
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
    }

    public class PointerEventData
    {
        public enum InputButton { Left, Right, Middle }
        public InputButton button;
    }

    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
}

namespace TMPro
{
    public enum TextAlignmentOptions { Center, Left }

    public class TMP_FontAsset : UnityEngine.Object { }

    public class TMP_Text : UnityEngine.UI.MaskableGraphic
    {
        public string text;
        public TMP_FontAsset font;
        public float fontSize, fontSizeMin, fontSizeMax;
        public bool enableAutoSizing;
        public TextAlignmentOptions alignment;
    }

    public class TextMeshProUGUI : TMP_Text { }
}

namespace UnityEngine.Localization
{
    public class LocalizedString
    {
        readonly string format;
        public LocalizedString(string format = "") => this.format = format;
        public bool IsEmpty => string.IsNullOrEmpty(format);
        /// <summary>
        /// Fills the stored pattern with string.Format, unlike Localization, which reads the entry
        /// from a string table and formats it with Smart Format.
        /// </summary>
        public string GetLocalizedString(params object[] arguments) => string.Format(format, arguments);
    }
}

namespace UnityEngine.Localization.Tables { public class StringTable { } }

namespace UnityEngine.Localization.SmartFormat.PersistentVariables { public class IntVariable { } }

namespace UnityEngine.InputSystem
{
    public class InputControl
    {
        public InputDevice device;
        public string displayName, shortDisplayName;
    }

    public class InputDevice : InputControl
    {
        public string layout;
        public InputDevice() => device = this;
    }

    public class Gamepad : InputDevice { }

    public struct InputBinding { public string effectivePath, groups; }

    public class InputAction
    {
        int performedFrame = -1;
        public string name;
        public bool enabled = true;
        public readonly List<InputBinding> bindings = new();
        public readonly List<InputControl> controls = new();
        /// <summary>Marks the action performed on the next frame, as a key press would.</summary>
        public void Perform() => performedFrame = Time.frameCount + 1;
        public bool WasPerformedThisFrame() => performedFrame == Time.frameCount;
        /// <summary>
        /// The path argument is ignored here, unlike the Input System, which matches it as well.
        /// </summary>
        public int GetBindingIndex(string group = null, string path = null) =>
            bindings.FindIndex(b => group == null || string.IsNullOrEmpty(b.groups) || b.groups.Split(';').Contains(group));
        public int GetBindingIndexForControl(InputControl control) => controls.IndexOf(control) < bindings.Count ? controls.IndexOf(control) : -1;
        public string GetBindingDisplayString(int bindingIndex) => bindings[bindingIndex].effectivePath.Split('/').Last().ToUpperInvariant();
    }

    public class InputActionAsset
    {
        public readonly List<InputAction> all = new();
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false) =>
            all.FirstOrDefault(a => a.name == actionNameOrId) ?? (throwIfNotFound ? throw new ArgumentException(actionNameOrId) : null);
    }

    public class PlayerInput
    {
        public InputActionAsset actions = new();
        public string currentControlScheme;
        public readonly List<InputDevice> devices = new();
    }

    public static class InputSystem
    {
        /// <summary>
        /// Compares the two names only, unlike the Input System, which also walks the base layouts.
        /// </summary>
        public static bool IsFirstLayoutBasedOnSecond(string first, string second) => first == second;
    }
}

namespace UnityEngine.InputSystem.DualShock { public class DualShockGamepad : Gamepad { } }
