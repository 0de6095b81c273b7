// Stand-in for the game's UI engine (UnityEngine, its UI module and the game's own text generator
// in UnityEngine.UI.Youthcat). It is not the engine and draws nothing: it keeps the objects, sends
// their messages and builds the text generation settings, so that TextBoost and its host can run.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using UnityEngine.Events;
using UnityEngine.UI.Youthcat;

namespace UnityEngine.Events {
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent<T0> {
        List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveAllListeners() => calls.Clear();
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in calls.ToArray()) call(arg0); }
        internal UnityEvent<T0> Copy() => new UnityEvent<T0> { calls = new List<UnityAction<T0>>(calls) };
    }
}

namespace UnityEngine {
    public struct Vector2 {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => default;
    }

    public struct Rect {
        public float width, height;
        public Vector2 size => new Vector2(width, height);
    }

    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }
    public enum TextAnchor { UpperLeft, MiddleLeft }

    public static class Mathf {
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static int RoundToInt(float f) => (int)Math.Round(f);
    }

    public struct TextGenerationSettings {
        public Font font;
        public int fontSize;
        public Vector2 generationExtents;
        public HorizontalWrapMode horizontalOverflow;
        public VerticalWrapMode verticalOverflow;
        public bool resizeTextForBestFit;
    }

    public class Object {
        public static T[] FindObjectsOfType<T>() where T : Component =>
            GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();

        /// <summary>A deep copy named "(Clone)", whose components and events are its own.</summary>
        public static GameObject Instantiate(GameObject original, Transform parent, bool worldPositionStays) {
            // The last argument is ignored here; Unity uses it to keep the copy's world position.
            GameObject copy = original.Copy(original.name + "(Clone)");
            copy.transform.Attach(parent);
            copy.Send(true);
            return copy;
        }

        public static void Destroy(Object obj) {
            // Destruction is immediate here and sends only OnDestroy; Unity defers it to the end
            // of the frame and sends OnDisable first to enabled behaviours.
            if (obj is Component c) { c.gameObject.components.Remove(c); GameObject.Send(c, "OnDestroy"); return; }
            GameObject go = (GameObject)obj;
            go.transform.Attach(null);
            foreach (GameObject g in go.Subtree(true).ToArray()) {
                GameObject.all.Remove(g);
                foreach (Component k in g.components.ToArray()) GameObject.Send(k, "OnDestroy");
            }
        }
    }

    public class Font : Object {
        /// <summary>
        /// These are settable fields here; in Unity a font's dynamic, fontSize and lineHeight are
        /// read-only.
        /// </summary>
        public bool dynamic = true;
        public int fontSize, lineHeight;
    }

    public sealed class GameObject : Object {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        public string name;
        public bool activeSelf { get; private set; } = true;

        /// <summary>
        /// Every object gets a RectTransform here, where Unity gives a plain Transform.
        /// </summary>
        public GameObject(string name) { this.name = name; all.Add(this); AddComponent<RectTransform>(); }

        public Transform transform => (Transform)components[0];
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public T AddComponent<T>() where T : Component, new() {
            T c = new T { gameObject = this };
            components.Add(c);
            // Awake runs at once here even on an inactive object; Unity holds Awake back until the
            // object is first active.
            Send(c, "Awake");
            if (activeInHierarchy) Send(c, "OnEnable");
            return c;
        }

        /// <summary>
        /// Deactivating sends no OnDisable here, unlike Unity.
        /// </summary>
        public void SetActive(bool value) {
            bool was = activeInHierarchy;
            activeSelf = value;
            if (!was && activeInHierarchy) Send(false);
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Subtree(includeInactive).SelectMany(g => g.components.OfType<T>()).ToArray();

        internal IEnumerable<GameObject> Subtree(bool includeInactive) {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (Transform child in transform.children.ToArray())
                foreach (GameObject g in child.gameObject.Subtree(includeInactive)) yield return g;
        }

        internal GameObject Copy(string copyName) {
            GameObject go = new GameObject(copyName) { activeSelf = activeSelf };
            RectTransform from = (RectTransform)transform, to = (RectTransform)go.transform;
            to.anchoredPosition = from.anchoredPosition; to.sizeDelta = from.sizeDelta;
            // Components are shallow copies, so a field pointing into the copied tree, such as an
            // input field's textComponent, still points at the original; Unity remaps such
            // references to the copies. Only a slider's listener list is duplicated.
            foreach (Component c in components.Skip(1)) {
                Component k = c.CloneTo(go);
                if (k is UI.Slider s) s.onValueChanged = s.onValueChanged.Copy();
                go.components.Add(k);
            }
            foreach (Transform child in transform.children) child.gameObject.Copy(child.name).transform.Attach(go.transform);
            return go;
        }

        // Awake (for new objects) and OnEnable to every active object of this subtree, as the engine does.
        internal void Send(bool awake) {
            foreach (GameObject g in Subtree(false).ToArray())
                foreach (Component c in g.components.ToArray()) {
                    if (awake) Send(c, "Awake");
                    Send(c, "OnEnable");
                }
        }

        // Messages are found by name on the component's own type or its bases, as the engine finds them.
        internal static void Send(Component c, string message) {
            for (Type t = c.GetType(); t != null; t = t.BaseType) {
                MethodInfo m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m == null) continue;
                // An exception from a message reaches the caller here; Unity logs it and carries
                // on.
                try { m.Invoke(c, null); } catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
                return;
            }
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string name => gameObject.name;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>(bool includeInactive) {
            for (Transform t = transform; t != null; t = t.parent) {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        internal Component CloneTo(GameObject go) {
            Component c = (Component)MemberwiseClone();
            c.gameObject = go;
            return c;
        }
    }

    public class MonoBehaviour : Component {
        /// <summary>
        /// Components have no enabled flag here, so this is only the object's activity.
        /// </summary>
        public bool isActiveAndEnabled => gameObject.activeInHierarchy;
    }

    public class Transform : Component {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public Transform Find(string path) {
            Transform t = this;
            foreach (string part in path.Split('/')) {
                t = t.children.FirstOrDefault(c => c.name == part);
                if (t == null) break;
            }
            return t;
        }

        /// <summary>Moves this object and tells the texts that move with it.</summary>
        public void SetParent(Transform p, bool worldPositionStays = true) {
            Attach(p);
            foreach (UI.Graphic g in GetComponentsInChildren<UI.Graphic>(true)) {
                g.OnTransformParentChanged();
                g.OnCanvasHierarchyChanged();
            }
        }

        internal void Attach(Transform p) {
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
        }
    }

    public class RectTransform : Transform {
        public Vector2 anchoredPosition, sizeDelta;
        // Anchors are not modelled: the rect is the size.
        public Rect rect => new Rect { width = sizeDelta.x, height = sizeDelta.y };
    }

    public class Canvas : MonoBehaviour {
        public float scaleFactor = 1f;

        public Canvas rootCanvas {
            get {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent) root = t.GetComponent<Canvas>() ?? root;
                return root;
            }
        }
    }
}

namespace UnityEngine.UI.Youthcat {
    public struct TextGenerationSettings {
        public Font font;
        public int fontSize;
        public Vector2 generationExtents;
        public HorizontalWrapMode horizontalOverflow;
        public VerticalWrapMode verticalOverflow;
        public bool resizeTextForBestFit, use2xTexture;
    }

    public struct TextGenerationMinimalSettings {
        public Font font;
        public int fontSize;
        public Vector2 generationExtents;
        public bool use2xTexture;
    }
}

namespace UnityEngine.UI {
    public class Graphic : MonoBehaviour {
        public Canvas canvas => GetComponentInParent<Canvas>(true);
        public RectTransform rectTransform => (RectTransform)transform;
        public virtual void SetDirty() { }
        [MethodImpl(MethodImplOptions.NoInlining)] protected internal void OnTransformParentChanged() => SetDirty();
        [MethodImpl(MethodImplOptions.NoInlining)] protected internal void OnCanvasHierarchyChanged() => SetDirty();
    }

    public class Text : Graphic {
        public Font font;
        /// <summary>
        /// A null text stays null here, so measuring it throws; Unity's setter turns null into an
        /// empty string.
        /// </summary>
        public string text = "";
        public int fontSize = 14, resizeTextMinSize = 10, resizeTextMaxSize = 40;
        public bool resizeTextForBestFit, useMeshGenerator = true;
        public HorizontalWrapMode horizontalOverflow;
        public VerticalWrapMode verticalOverflow;
        public TextAnchor alignment;
        // What the last regeneration got: the mesh generator's settings, or the legacy generator's.
        public UI.Youthcat.TextGenerationSettings meshSettings;
        public UnityEngine.TextGenerationSettings legacySettings;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public UI.Youthcat.TextGenerationSettings GetMeshGenerationSettings(Vector2 extents) => new UI.Youthcat.TextGenerationSettings {
            font = font, fontSize = fontSize, generationExtents = extents, horizontalOverflow = horizontalOverflow,
            verticalOverflow = verticalOverflow, resizeTextForBestFit = resizeTextForBestFit, use2xTexture = true };

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TextGenerationMinimalSettings GetMeshGenerationMinimalSettings(Vector2 extents) =>
            new TextGenerationMinimalSettings { font = font, fontSize = fontSize, generationExtents = extents, use2xTexture = true };

        [MethodImpl(MethodImplOptions.NoInlining)]
        public UnityEngine.TextGenerationSettings GetGenerationSettings(Vector2 extents) => new UnityEngine.TextGenerationSettings {
            font = font, fontSize = fontSize, generationExtents = extents, horizontalOverflow = horizontalOverflow,
            verticalOverflow = verticalOverflow, resizeTextForBestFit = resizeTextForBestFit };

        public float pixelsPerUnit {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                // Unity returns 1 when the text has no canvas, and 1 for a bitmap font whose size
                // is zero or less, where this stub falls through to the canvas scale.
                if (font != null && !font.dynamic && font.fontSize > 0 && fontSize > 0) return (float)font.fontSize / fontSize;
                return canvas != null ? canvas.rootCanvas.scaleFactor : 1f;
            }
        }

        // Measured at half an em a character, from the legacy generator's settings.
        public float preferredWidth {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { UnityEngine.TextGenerationSettings s = GetGenerationSettings(Vector2.zero); return text.Split('\n').Max(l => l.Length) * s.fontSize * 0.5f; }
        }

        public float preferredHeight {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { UnityEngine.TextGenerationSettings s = GetGenerationSettings(Vector2.zero); return text.Split('\n').Length * s.fontSize * (float)s.font.lineHeight / s.font.fontSize; }
        }

        public override void SetDirty() {
            Vector2 box = rectTransform.rect.size;
            if (useMeshGenerator) meshSettings = GetMeshGenerationSettings(box);
            else legacySettings = GetGenerationSettings(box);
        }

        [MethodImpl(MethodImplOptions.NoInlining)] protected void OnEnable() => SetDirty();
    }

    public class InputField : MonoBehaviour {
        public Text textComponent;
        public bool multiLine;
        /// <summary>
        /// The field's sizes are taken from its text component here; Unity's field measures its own
        /// text with its own generator.
        /// </summary>
        public float preferredWidth { [MethodImpl(MethodImplOptions.NoInlining)] get => textComponent.preferredWidth; }
        public float preferredHeight { [MethodImpl(MethodImplOptions.NoInlining)] get => textComponent.preferredHeight; }
    }

    public class Mask : MonoBehaviour { }
    public class RectMask2D : MonoBehaviour { }
    public class ScrollRect : MonoBehaviour { }

    public class Slider : MonoBehaviour {
        public float minValue, maxValue = 1f;
        public bool wholeNumbers;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();
        float current;

        // Clamped and rounded as set; listeners hear only a change.
        public float value {
            get => current;
            set {
                float v = Math.Max(minValue, Math.Min(maxValue, value));
                if (wholeNumbers) v = (float)Math.Round(v);
                if (v == current) return;
                current = v;
                onValueChanged.Invoke(v);
            }
        }
    }
}
