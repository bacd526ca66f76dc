// Stand-in for UnityEngine (core, UI, EventSystems, Events, SceneManagement, Networking) and TextMesh Pro: not them, only the
// types and members the mod uses, with plain working bodies so the mod's code runs outside the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public enum HideFlags { None, HideInHierarchy }
    public enum KeyCode { None, Tab }
    public enum AudioType { UNKNOWN, OGGVORBIS }

    /// <summary>
    /// Equality here compares components exactly, unlike Unity's Vector3 ==, which treats vectors
    /// closer than a small tolerance as equal.
    /// </summary>
    public record struct Vector3(float x, float y, float z = 0f)
    {
        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    /// <summary>
    /// Holds Euler angles directly and does no rotation math, unlike Unity, whose Quaternion stores
    /// x, y, z and w components; identity here is simply the all-zero default.
    /// </summary>
    public record struct Quaternion(Vector3 eulerAngles)
    {
        public static Quaternion identity => default;
        public static Quaternion Euler(Vector3 euler) => new Quaternion(euler);
    }

    public record struct Color(float r, float g, float b, float a = 1f)
    {
        public static Color clear => new Color(0f, 0f, 0f, 0f);
        public static Color white => new Color(1f, 1f, 1f);
        public static Color cyan => new Color(0f, 1f, 1f);
    }

    public record struct Color32(byte r, byte g, byte b, byte a)
    {
        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    }

    public class Object
    {
        public virtual string name { get; set; }
        public HideFlags hideFlags;
        internal bool destroyed;
        static readonly List<Object> pendingDestroy = new List<Object>();

        internal virtual bool IsDestroyed => destroyed;
        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.IsDestroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

        /// <summary>
        /// Does nothing here, unlike Unity, where it keeps the object alive when a new scene
        /// replaces the current one; this stub's scene loading removes no objects anyway.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        // Marks the object (a GameObject with its children and components) destroyed and calls OnDestroy;
        // as in Unity, it leaves its parent at the end of the frame.
        public static void Destroy(Object obj)
        {
            // The destroyed flag makes the object compare equal to null at once, unlike Unity,
            // where it still compares unequal to null until the frame ends.
            if (!IsNull(obj))
            {
                MarkDestroyed(obj);
                pendingDestroy.Add(obj);
            }
        }

        static void MarkDestroyed(Object obj)
        {
            obj.destroyed = true;
            if (obj is GameObject go)
            {
                go.components.ForEach(MarkDestroyed);
                foreach (Transform child in go.transform)
                {
                    MarkDestroyed(child.gameObject);
                }
            }
            else if (obj is MonoBehaviour mb && MonoBehaviour.live.Remove(mb))
            {
                MonoBehaviour.Call(mb, "OnDestroy");
            }
        }

        internal static void EndFrame()
        {
            foreach (Object obj in pendingDestroy.ToList())
            {
                if (obj is GameObject go)
                {
                    go.transform.SetParent(null);
                }
                else if (obj is Component c)
                {
                    c.gameObject.components.Remove(c);
                }
            }
            pendingDestroy.Clear();
        }

        // Clones the whole hierarchy of the original; references inside it point at the clone's own copies.
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();
            GameObject clone = CloneTree(source, map, pairs);
            foreach ((Component from, Component to) in pairs)
            {
                // Copies every field, private ones included, except the owner link, unlike Unity,
                // which copies only serialized fields and gives the rest their initial values.
                for (Type t = from.GetType(); t != typeof(Object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.Name != nameof(Component.go))
                        {
                            f.SetValue(to, CloneValue(f.GetValue(from), map));
                        }
                    }
                }
            }
            clone.transform.SetParent(parent);
            foreach ((Component _, Component to) in pairs)
            {
                if (to is MonoBehaviour mb)
                {
                    // Awake runs for every cloned behaviour even when the clone is inactive,
                    // unlike Unity, which waits until the object becomes active.
                    MonoBehaviour.Call(mb, "Awake");
                }
            }
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            GameObject clone = new GameObject(source.name) { layer = source.layer, hideFlags = source.hideFlags };
            clone.SetActive(source.activeSelf);
            map[source] = clone;
            map[source.transform] = clone.transform;
            pairs.Add((source.transform, clone.transform));
            foreach (Component c in source.components.Where(c => !(c is Transform)))
            {
                Component copy = (Component)Activator.CreateInstance(c.GetType());
                copy.go = clone;
                clone.components.Add(copy);
                if (copy is MonoBehaviour mb)
                {
                    MonoBehaviour.live.Add(mb);
                }
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (Transform child in source.transform)
            {
                CloneTree(child.gameObject, map, pairs);
            }
            return clone;
        }

        static object CloneValue(object value, Dictionary<object, object> map)
        {
            if (value == null)
            {
                return null;
            }
            if (map.TryGetValue(value, out object mapped))
            {
                return mapped;
            }
            Type t = value.GetType();
            if (value is Object || t.IsValueType || value is string || value is Delegate)
            {
                return value;
            }
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CloneValue(array.GetValue(i), map), i);
                }
                return copy;
            }
            if (value is IList list && t.IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object item in list)
                {
                    copy.Add(CloneValue(item, map));
                }
                return copy;
            }
            if (!t.IsDefined(typeof(SerializableAttribute), false))
            {
                return value;
            }
            object clone = RuntimeHelpers.GetUninitializedObject(t);
            map[value] = clone;
            for (; t != null; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    f.SetValue(clone, CloneValue(f.GetValue(value), map));
                }
            }
            return clone;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool active = true;
        public int layer;

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            components.Add(new Transform { go = this });
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) => active = value;

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { go = this };
            components.Add(component);
            if (component is MonoBehaviour mb)
            {
                MonoBehaviour.live.Add(mb);
                // Awake is called even when the GameObject is inactive, unlike Unity, which defers
                // it until the object is activated.
                MonoBehaviour.Call(mb, "Awake");
            }
            return component;
        }

        public T GetComponent<T>() => components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }
        internal override bool IsDestroyed => destroyed || go.destroyed;
        public T GetComponent<T>() => go.GetComponent<T>();
    }

    public class Transform : Component, IEnumerable
    {
        readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation;
        public Vector3 localScale = Vector3.one;
        public Transform parent { get; private set; }
        public int childCount => children.Count;

        public Transform GetChild(int index) => index >= 0 && index < children.Count ? children[index] : throw new ArgumentOutOfRangeException(nameof(index), "Transform child out of bounds");

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        public void SetSiblingIndex(int index)
        {
            parent.children.Remove(this);
            parent.children.Insert(Math.Min(Math.Max(index, 0), parent.children.Count), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal static readonly List<MonoBehaviour> live = new List<MonoBehaviour>();

        internal static void Call(MonoBehaviour target, string method)
        {
            try
            {
                target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        // The frame step (stand-in only, called by the host): Update on every active, enabled behaviour,
        // then the end of the frame: destroyed objects leave the hierarchy and the frame's input is cleared.
        public static void Step()
        {
            foreach (MonoBehaviour mb in live.ToList())
            {
                if (mb && mb.enabled && mb.gameObject.activeInHierarchy)
                {
                    Call(mb, "Update");
                }
            }
            Object.EndFrame();
            Input.Clear();
        }
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Sprite : Object
    {
        public Sprite(string name) => this.name = name;
    }

    public class Animator : Behaviour { }

    public class AudioClip : Object
    {
        public byte[] data;
    }

    public class ParticleSystem : Component
    {
        float rate;
        public EmissionModule emission => new EmissionModule(this);

        public struct EmissionModule
        {
            readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem system) => this.system = system;
            public MinMaxCurve rateOverTime { get => new MinMaxCurve(system.rate); set => system.rate = value.constant; }
        }

        public record struct MinMaxCurve(float constant);
    }

    public static class LayerMask
    {
        static readonly string[] layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Background_Back", "WORLD_MAP_BORDER" };
        /// <summary>
        /// Looks names up in a fixed table instead of the project's layer settings; an unknown name
        /// gives -1, as in Unity.
        /// </summary>
        public static int NameToLayer(string layerName) => Array.IndexOf(layers, layerName);
    }

    // Keys and buttons that the host presses for the current frame.
    public static class Input
    {
        static readonly HashSet<string> buttons = new HashSet<string>();
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        public static bool GetButtonDown(string buttonName) => buttons.Contains(buttonName);
        public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
        public static void PressButton(string buttonName) => buttons.Add(buttonName);
        public static void PressKey(KeyCode key) => keys.Add(key);
        internal static void Clear()
        {
            buttons.Clear();
            keys.Clear();
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public bool nativeSize;
        /// <summary>
        /// Only records a flag, unlike Unity, which resizes the image's RectTransform to the
        /// sprite's size.
        /// </summary>
        public void SetNativeSize() => nativeSize = true;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public class UnityEvent<T0>
    {
        List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke(T0 arg0) => listeners.ToList().ForEach(l => l(arg0));
    }
}

namespace UnityEngine.EventSystems
{
    public enum EventTriggerType { PointerEnter, PointerExit, PointerClick, Submit, Cancel }

    // Event data; the stand-in says which device the event came from.
    public class BaseEventData
    {
        public InputType inputType;
        public BaseEventData(InputType inputType) => this.inputType = inputType;
    }

    public class EventTrigger : MonoBehaviour
    {
        [Serializable]
        public class TriggerEvent : Events.UnityEvent<BaseEventData> { }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();

        void Execute(EventTriggerType id, BaseEventData eventData) => triggers.Where(e => e.eventID == id).ToList().ForEach(e => e.callback.Invoke(eventData));
        public void OnPointerClick(BaseEventData eventData) => Execute(EventTriggerType.PointerClick, eventData);
        public void OnSubmit(BaseEventData eventData) => Execute(EventTriggerType.Submit, eventData);
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
        /// <summary>
        /// Only raises sceneLoaded, synchronously, and loads or unloads nothing, unlike Unity,
        /// where a single-mode load replaces the scene's objects and completes in the next frame.
        /// </summary>
        public static void LoadScene(string sceneName) => sceneLoaded?.Invoke(new Scene { name = sceneName }, LoadSceneMode.Single);
    }
}

namespace UnityEngine.Networking
{
    // Reads a file: URI at once; the error flag is set when the file is missing.
    public class UnityWebRequest
    {
        readonly string uri;
        internal AudioClip clip;
        public bool isDone;
        public bool isHttpError;
        public bool isNetworkError;

        internal UnityWebRequest(string uri) => this.uri = uri;

        /// <summary>
        /// Finishes before returning and sets isDone, unlike Unity, where it starts an asynchronous
        /// operation that the caller waits on.
        /// </summary>
        public void SendWebRequest()
        {
            string path = uri.Substring("file:///".Length);
            if (!Path.IsPathRooted(path))
            {
                path = "/" + path;
            }
            isNetworkError = !File.Exists(path);
            if (!isNetworkError)
            {
                clip = new AudioClip { data = File.ReadAllBytes(path) };
            }
            isDone = true;
        }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest(uri);
    }

    public static class DownloadHandlerAudioClip
    {
        public static AudioClip GetContent(UnityWebRequest www) => www.clip;
    }
}

namespace TMPro
{
    // Stand-in for TextMesh Pro: the text component the mod writes to.
    public enum TextAlignmentOptions { Center, CenterGeoAligned }

    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text;
        public float fontSize;
        public TextAlignmentOptions alignment;
        public void SetText(string sourceText) => text = sourceText;
    }
}
