// Stand-in for the Unity engine: a plain object tree with components, the frame loop the engine
// runs (Awake, OnEnable, Start, Update, LateUpdate) and the value types the plug-in calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int ids;
        readonly int id = ++ids;
        internal bool destroyed;
        public string name { get; set; }
        public int GetInstanceID() => id;
        /// <summary>
        /// Destroy acts at once here, where Unity waits until the end of the frame. Destroying a
        /// single component here sends it no OnDestroy, and destroying an object sends no OnDisable
        /// first, though Unity sends both.
        /// </summary>
        public static void Destroy(Object target)
        {
            if (target is GameObject go) go.DestroyTree();
            else if (target is Component c) { c.destroyed = true; c.gameObject.components.Remove(c); }
        }
        /// <summary>
        /// This stub also returns components on inactive objects, which Unity's FindObjectOfType
        /// skips by default.
        /// </summary>
        public static T FindObjectOfType<T>() where T : Object =>
            GameObject.all.Where(g => !g.destroyed).SelectMany(g => g.components).OfType<T>().FirstOrDefault();
        public static implicit operator bool(Object o) => o is not null && !o.destroyed;
        public static bool operator ==(Object a, Object b) => a is null || a.destroyed ? b is null || b.destroyed : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o && this == o;
        public override int GetHashCode() => id;
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T GetComponentInParent<T>() where T : class
        {
            for (var t = transform; t != null; t = t.parent)
                if (t.GetComponent<T>() is T found) return found;
            return null;
        }
        public T GetComponentInChildren<T>(bool includeInactive = false) where T : class
        {
            if ((includeInactive || gameObject.activeInHierarchy) && GetComponent<T>() is T own) return own;
            foreach (Transform child in transform)
                if (child.GetComponentInChildren<T>(includeInactive) is T found) return found;
            return null;
        }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        /// <summary>
        /// Disabling sends no OnDisable here, unlike Unity.
        /// </summary>
        public bool enabled { get => isEnabled; set { if (isEnabled == value) return; isEnabled = value; if (value && gameObject.activeInHierarchy) Send("OnEnable"); } }
        public bool isActiveAndEnabled => enabled && gameObject && gameObject.activeInHierarchy;
        internal bool started, awoken;
        internal void Send(string message)
        {
            for (var type = GetType(); type != null && type != typeof(Behaviour); type = type.BaseType)
            {
                var method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null) { method.Invoke(this, null); return; }
            }
        }
    }

    public class MonoBehaviour : Behaviour { }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new();
        internal readonly List<Component> components = new();
        bool active = true;
        public Transform transform { get; }
        public GameObject(string name = "GameObject", params Type[] components)
        {
            this.name = name;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            this.components.Add(transform);
            all.Add(this);
            foreach (var type in components.Where(t => !typeof(Transform).IsAssignableFrom(t))) AddComponent(type);
        }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Deactivating sends no OnDisable here, unlike Unity.
        /// </summary>
        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            if (!was && activeInHierarchy) Enable();
        }
        void Enable()
        {
            foreach (var behaviour in components.OfType<Behaviour>().ToList())
            {
                if (!behaviour.awoken) { behaviour.awoken = true; behaviour.Send("Awake"); }
                if (behaviour.enabled) behaviour.Send("OnEnable");
            }
            foreach (Transform child in transform) if (child.gameObject.activeSelf) child.gameObject.Enable();
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            // The name is copied once here. In Unity, Component.name always reads the GameObject's
            // name.
            component.name = name;
            components.Add(component);
            if (component is Behaviour behaviour && activeInHierarchy) { behaviour.awoken = true; behaviour.Send("Awake"); if (component) behaviour.Send("OnEnable"); }
            return component;
        }
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
        internal void DestroyTree()
        {
            foreach (Transform child in transform.children.ToList()) child.gameObject.DestroyTree();
            foreach (var behaviour in components.OfType<Behaviour>()) { behaviour.Send("OnDestroy"); behaviour.destroyed = true; }
            destroyed = true;
            transform.SetParent(null);
            all.Remove(this);
        }
        /// <summary>Runs one engine frame over every live, active behaviour.</summary>
        public static void Frame()
        {
            // Each frame adds exactly one second here, where Unity measures real time.
            Time.frameCount++; Time.unscaledTime += 1f;
            foreach (var message in new[] { "Start", "Update", "LateUpdate" })
                foreach (var behaviour in all.ToList().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Behaviour>().ToList()))
                {
                    if (!behaviour.isActiveAndEnabled) continue;
                    if (message != "Start") behaviour.Send(message);
                    else if (!behaviour.started) { behaviour.started = true; behaviour.Send("Start"); }
                }
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new();
        public Transform parent { get; private set; }
        public Quaternion localRotation { get; set; }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
        public void SetParent(Transform value, bool worldPositionStays = true)
        {
            parent?.children.Remove(this);
            parent = value;
            value?.children.Add(this);
        }
        public int GetSiblingIndex() => parent == null ? 0 : parent.children.IndexOf(this);
        public void SetSiblingIndex(int index)
        {
            if (parent == null) return;
            parent.children.Remove(this);
            parent.children.Insert(Math.Clamp(index, 0, parent.children.Count), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public bool IsChildOf(Transform other)
        {
            for (var t = this; t != null; t = t.parent) if (t == other) return true;
            return false;
        }
        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
                if ((t = t.children.FirstOrDefault(c => c.gameObject.name == part)) == null) return null;
            return t;
        }
        /// <summary>
        /// Identity here. Unity applies position, rotation and scale.
        /// </summary>
        public virtual Vector3 TransformPoint(Vector3 point) => point;
        public virtual Vector3 InverseTransformPoint(Vector3 point) => point;
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta, anchoredPosition, anchorMin, anchorMax, pivot = new(.5f, .5f), offsetMin, offsetMax;
        /// <summary>
        /// Anchors are ignored here, where in Unity sizeDelta equals the rect size only when the
        /// anchors meet. A 60 by 60 cell with a centred pivot gives (-30, -30, 60, 60).
        /// </summary>
        public Rect rect => new(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
        /// <summary>
        /// Gives the local rect corners with no transform applied, unlike Unity's world-space
        /// corners.
        /// </summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = new(r.xMin, r.yMin); corners[1] = new(r.xMin, r.yMax);
            corners[2] = new(r.xMax, r.yMax); corners[3] = new(r.xMax, r.yMin);
        }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public float xMin => x;
        public float yMin => y;
        public float xMax => x + width;
        public float yMax => y + height;
        public Vector2 center => new(x + width / 2, y + height / 2);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new(0, 0);
        public static Vector2 one => new(1, 1);
        public static Vector2 up => new(0, 1);
        public static Vector2 down => new(0, -1);
        public static Vector2 right => new(1, 0);
        public static Vector2 operator *(Vector2 a, float b) => new(a.x * b, a.y * b);
        public static Vector2 operator *(Vector2 a, Vector2 b) => new(a.x * b.x, a.y * b.y);
        public static Vector2 operator -(Vector2 a) => new(-a.x, -a.y);
        public static implicit operator Vector3(Vector2 v) => new(v.x, v.y);
        public override string ToString() => $"({x}, {y})";
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z = 0) { this.x = x; this.y = y; this.z = z; }
        public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);
    }

    public struct Vector4 { public static Vector4 zero => default; }

    public struct Quaternion
    {
        public float z;
        /// <summary>
        /// Only the z angle is kept here. Unity builds a full rotation.
        /// </summary>
        public static Quaternion Euler(float x, float y, float z) => new() { z = z };
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new(1, 1, 1);
        public static Color black => new(0, 0, 0);
        public static bool operator ==(Color x, Color y) => x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a;
        public static bool operator !=(Color x, Color y) => !(x == y);
        public override bool Equals(object o) => o is Color c && c == this;
        public override int GetHashCode() => (r, g, b, a).GetHashCode();
    }

    public struct Color32
    {
        public byte r, g, b, a;
        /// <summary>
        /// This truncates without clamping, where Unity clamps to 0 to 1 and rounds: 0.5 gives 127
        /// here and 128 in Unity.
        /// </summary>
        public static implicit operator Color32(Color c) => new() { r = (byte)(c.r * 255), g = (byte)(c.g * 255), b = (byte)(c.b * 255), a = (byte)(c.a * 255) };
    }

    public static class Mathf
    {
        public static int Min(int a, int b) => Math.Min(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);
        /// <summary>
        /// Uses a fixed tolerance here. Unity's tolerance scales with the size of the values.
        /// </summary>
        public static bool Approximately(float a, float b) => Math.Abs(a - b) < 1e-5f;
    }

    public static class Time
    {
        public static int frameCount { get; internal set; }
        public static float unscaledTime { get; internal set; }
    }

    public static class Application { public static string version { get; set; } = "0.8.071"; }

    public enum KeyCode { LeftControl }

    public static class Input
    {
        public static readonly HashSet<KeyCode> Held = new();
        public static bool GetKey(KeyCode key) => Held.Contains(key);
    }

    public class Sprite : Object { }

    public class SpriteRenderer : Component { public Sprite sprite; }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new();
        public void AddListener(UnityAction action) => listeners.Add(action);
        public void RemoveListener(UnityAction action) => listeners.Remove(action);
        public void Invoke() { foreach (var action in listeners.ToList()) action(); }
    }
}
