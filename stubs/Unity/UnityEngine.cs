// Stand-in for the UnityEngine namespace (the core of the Unity engine): objects with Unity's null
// rules, GameObject/Component/Transform, MonoBehaviour with coroutines and Invoke, Time, Input,
// Application, Debug, PlayerPrefs, JsonUtility and the plain value types and assets that the
// project's scripts call. Nothing is rendered or played: graphics, audio and layout are plain state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UnityStandIn;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool m_Destroyed;
        [NonSerialized] internal bool m_IsAsset;
        [SerializeField] string m_Name = "";

        public virtual string name { get => m_Name; set => m_Name = value; }

        static bool IsNull(Object o) => o is null || o.m_Destroyed;

        public static implicit operator bool(Object exists) => !IsNull(exists);
        public static bool operator ==(Object x, Object y) => IsNull(x) && IsNull(y) || !IsNull(x) && !IsNull(y) && ReferenceEquals(x, y);
        public static bool operator !=(Object x, Object y) => !(x == y);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static void Destroy(Object obj) => Engine.QueueDestroy(obj, 0f);
        public static void Destroy(Object obj, float t) => Engine.QueueDestroy(obj, t);

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            if (go.transform.parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects."); return; }
            go.m_KeepOnLoad = true;
        }

        /// <summary>
        /// Both overloads forward to the three-argument Instantiate, and that overload never uses
        /// worldPositionStays.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        /// <summary>
        /// worldPositionStays is ignored, because the copy is always parented with
        /// SetParent(parent, false). In Unity, passing true keeps the copy's world position.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            return (T)Cloner.Clone(original, parent);
        }

        public static T FindFirstObjectByType<T>() where T : Object =>
            Engine.SceneObjects().Where(g => g.activeInHierarchy)
                .SelectMany(g => g.m_Components).OfType<T>().FirstOrDefault(o => !(o is Behaviour b) || b.enabled);
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject m_GameObject;
        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.transform;
        public override string name { get => m_GameObject?.name; set { if (m_GameObject != null) m_GameObject.name = value; } }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (!(this is MonoBehaviour b) || !b.m_Awoken || gameObject == null || !gameObject.activeInHierarchy) return;
                if (value && !b.m_OnEnabled) { b.m_OnEnabled = true; Engine.Call(b, "OnEnable"); }
                else if (!value && b.m_OnEnabled) { b.m_OnEnabled = false; Engine.Call(b, "OnDisable"); }
            }
        }

        public bool isActiveAndEnabled => m_Enabled && gameObject != null && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool m_Awoken, m_OnEnabled, m_Started;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public void StopCoroutine(Coroutine routine) => Engine.StopCoroutines(this, c => c == routine);
        public void StopCoroutine(IEnumerator routine) => Engine.StopCoroutines(this, c => c.m_Routine == routine);
        public void StopAllCoroutines() => Engine.StopCoroutines(this, null);
        public void Invoke(string methodName, float time) => Engine.AddInvoke(this, methodName, time);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        [NonSerialized] internal bool m_KeepOnLoad;
        [SerializeField] internal bool m_ActiveSelf = true;
        Transform m_Transform;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            // A GameObject built with new gets a RectTransform here, not the plain Transform that
            // Unity gives it.
            m_Transform = new RectTransform();
            Attach(m_Transform);
            Engine.Roots.Add(this);
        }

        internal GameObject(string name, Transform transform)
        {
            this.name = name;
            m_Transform = transform;
            Attach(transform);
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => m_ActiveSelf && (transform.m_Parent == null || transform.m_Parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            var was = activeInHierarchy;
            m_ActiveSelf = value;
            if (was && !activeInHierarchy) Engine.Deactivate(this);
            else if (!was && activeInHierarchy) Engine.Activate(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(require.m_Type) == null) AddComponent(require.m_Type);
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            Engine.Added(c);
            return c;
        }

        internal void Attach(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
            if (c is MonoBehaviour b) Engine.Register(b);
        }

        public T GetComponent<T>() => m_Components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => m_Components.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => m_Components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            found.AddRange(go.m_Components.OfType<T>());
            foreach (var child in go.transform.m_Children) Collect(child.gameObject, includeInactive, found);
        }

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.m_Parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        [SerializeField] Vector3 m_LocalPosition;
        [SerializeField] Vector3 m_LocalScale = Vector3.one;
        [SerializeField] Vector3 m_LocalEulerAngles;

        public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
        public Vector3 localEulerAngles { get => m_LocalEulerAngles; set => m_LocalEulerAngles = value; }
        /// <summary>
        /// The world position is the parent's world position plus the local one, so the parent's
        /// rotation and scale are ignored. Unity transforms the local position through the parent's
        /// full matrix.
        /// </summary>
        public Vector3 position
        {
            get => m_Parent == null ? m_LocalPosition : m_Parent.position + m_LocalPosition;
            set => m_LocalPosition = m_Parent == null ? value : value - m_Parent.position;
        }
        /// <summary>
        /// The world angles are the parents' Euler angles added up, rather than rotations composed
        /// as in Unity. The two agree only for turns about the same axis.
        /// </summary>
        public Vector3 eulerAngles
        {
            get => m_Parent == null ? m_LocalEulerAngles : m_Parent.eulerAngles + m_LocalEulerAngles;
            set => m_LocalEulerAngles = m_Parent == null ? value : value - m_Parent.eulerAngles;
        }

        public Transform parent { get => m_Parent; set => SetParent(value); }
        public Transform root => m_Parent == null ? this : m_Parent.root;
        public int childCount => m_Children.Count;
        public Transform GetChild(int index) => m_Children[index];
        public IEnumerator GetEnumerator() => m_Children.ToList().GetEnumerator();

        public void SetParent(Transform p) => SetParent(p, true);

        /// <summary>
        /// worldPositionStays is never read, so the local position is kept as it is whatever the
        /// flag says. With true, Unity would change the local position so that the world position
        /// stays the same.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == m_Parent) return;
            for (var t = p; t != null; t = t.m_Parent)
                if (t == this) throw new InvalidOperationException("A transform can't be its own ancestor.");
            var go = gameObject;
            var wasLive = go.activeInHierarchy && Engine.InScene(go);
            if (m_Parent != null) m_Parent.m_Children.Remove(this);
            else Engine.Roots.Remove(go);
            m_Parent = p;
            if (p != null) p.m_Children.Add(this);
            else if (!go.m_IsAsset) Engine.Roots.Add(go);
            var isLive = go.activeInHierarchy && Engine.InScene(go);
            if (wasLive && !isLive) Engine.Deactivate(go);
            else if (!wasLive && isLive) Engine.Activate(go);
        }

        /// <summary>Finds a child by name, or by a path such as "A/B/C".</summary>
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                t = t.m_Children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public bool IsChildOf(Transform parent)
        {
            for (var t = this; t != null; t = t.m_Parent)
                if (t == parent) return true;
            return false;
        }
    }

    public class RectTransform : Transform
    {
        [SerializeField] Vector2 m_AnchoredPosition;
        [SerializeField] Vector2 m_SizeDelta = new Vector2(100, 100);
        [SerializeField] Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchoredPosition { get => m_AnchoredPosition; set => m_AnchoredPosition = value; }
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
        public Vector2 anchorMin { get => m_AnchorMin; set => m_AnchorMin = value; }
        public Vector2 anchorMax { get => m_AnchorMax; set => m_AnchorMax = value; }
        public Vector2 pivot { get => m_Pivot; set => m_Pivot = value; }
        /// <summary>
        /// The rect is always sizeDelta around the pivot, and the anchors and the parent's size
        /// play no part. In Unity the size is sizeDelta plus the anchor spread times the parent's
        /// size.
        /// </summary>
        public Rect rect => new Rect(-m_Pivot.x * m_SizeDelta.x, -m_Pivot.y * m_SizeDelta.y, m_SizeDelta.x, m_SizeDelta.y);
    }

    /// <summary>Copies objects as Instantiate does: the whole tree, its serialized fields, and
    /// references inside the tree pointed at the copies.</summary>
    static class Cloner
    {
        public static Object Clone(Object original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            Object result;
            if (original is GameObject go || original is Component)
            {
                var source = original as GameObject ?? ((Component)original).gameObject;
                var copy = CopyTree(source, map);
                foreach (var pair in map.ToList()) CopyFields(pair.Key, pair.Value, map);
                copy.name = source.name + "(Clone)";
                Engine.Roots.Add(copy);
                Engine.Loading++;
                try { copy.transform.SetParent(parent, false); }
                finally { Engine.Loading--; }
                result = map[original];
                Engine.Activate(copy);
            }
            else
            {
                result = (Object)Activator.CreateInstance(original.GetType(), true);
                map[original] = result;
                CopyFields(original, result, map);
                result.name = original.name + "(Clone)";
            }
            return result;
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var transform = (Transform)Activator.CreateInstance(source.transform.GetType(), true);
            var copy = new GameObject(source.name, transform) { m_ActiveSelf = source.m_ActiveSelf };
            map[source] = copy;
            map[source.transform] = transform;
            foreach (var c in source.m_Components)
            {
                if (c is Transform) continue;
                var clone = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(clone);
                map[c] = clone;
            }
            foreach (var child in source.transform.m_Children)
            {
                var childCopy = CopyTree(child.gameObject, map);
                childCopy.transform.m_Parent = transform;
                transform.m_Children.Add(childCopy.transform);
            }
            return copy;
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly && !f.IsNotSerialized
                        && !typeof(Delegate).IsAssignableFrom(f.FieldType))
                        yield return f;
        }

        static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (var f in SerializedFields(source.GetType()))
                f.SetValue(target, CopyValue(f.GetValue(source), map));
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _: return value;
                case Events.UnityEventBase e: return e.CloneFor(map);
                case Array a:
                    var array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (var i = 0; i < a.Length; i++) array.SetValue(CopyValue(a.GetValue(i), map), i);
                    return array;
                case IList list when value.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) newList.Add(CopyValue(item, map));
                    return newList;
            }
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || !type.IsSerializable) return type.IsValueType || type.IsSerializable ? value : null;
            var copy = type.IsValueType ? value : Activator.CreateInstance(type, true);
            foreach (var f in SerializedFields(type)) f.SetValue(copy, CopyValue(f.GetValue(value), map));
            return copy;
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal object m_Wait;
        internal float m_WaitUntil;
        internal bool m_Done;
        internal int m_StartFrame;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> _predicate;
        public WaitUntil(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting => !_predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        internal volatile bool m_IsDone;
        public bool isDone => m_IsDone;
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup => Engine.RealTime;

        internal static void Advance(float dt)
        {
            frameCount++;
            deltaTime = dt;
            time += dt;
        }

        internal static void Reset()
        {
            time = 0;
            deltaTime = 0;
            frameCount = 0;
        }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public static class Application
    {
        public static string persistentDataPath => Engine.PersistentDataPath;
        /// <summary>
        /// dataPath is the directory of the running assembly. In a Unity player it is the game's
        /// data folder.
        /// </summary>
        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        /// <summary>
        /// platform is always LinuxPlayer and isEditor always false, whatever machine runs the
        /// code. targetFrameRate is kept but changes nothing.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static bool isEditor => false;
        public static int targetFrameRate { get; set; } = -1;
        public static void Quit() => Engine.QuitRequested = true;
        /// <summary>
        /// OpenURL opens nothing and only logs the url.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Open URL: " + url);
    }

    public static class Debug
    {
        public static bool developerConsoleVisible { get; set; }
        public static void Log(object message) => Write("Log", message);
        public static void LogWarning(object message) => Write("Warning", message);
        public static void LogError(object message) => Write("Error", message);
        /// <summary>
        /// The context object is ignored, and the message is logged as it would be without one.
        /// </summary>
        public static void LogError(object message, Object context) => Write("Error", message);
        public static void LogException(Exception exception) => Write("Exception", exception);

        /// <summary>
        /// Each message is one "[kind] message" line on Engine.LogWriter, with no stack trace. When
        /// no writer is set, nothing is logged.
        /// </summary>
        static void Write(string kind, object message)
        {
            var line = "[" + kind + "] " + message;
            Engine.LogWriter?.WriteLine(line);
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static Rect safeArea => new Rect(0, 0, width, height);
        public static bool fullScreen { get; set; }
        public static FullScreenMode fullScreenMode { get; set; }
        public static int sleepTimeout { get; set; }

        /// <summary>
        /// The new size can be read at once. In Unity, Screen.width and height change only after
        /// the current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
        }
    }

    public sealed class SleepTimeout
    {
        public const int SystemSetting = -2;
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier =>
            BitConverter.ToString(System.Security.Cryptography.SHA1.HashData(
                System.Text.Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName))).Replace("-", "").ToLowerInvariant();
    }

    public static class Caching
    {
        /// <summary>
        /// Caching.ready is always true.
        /// </summary>
        public static bool ready => true;
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, PageUp = 280, PageDown = 281,
        RightShift = 303, LeftShift = 304
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public TouchPhase phase { get; set; }
        public Vector2 position { get; set; }
    }

    /// <summary>Keys as the host presses them: a key is down and held for one frame and up the next;
    /// the mouse is never pressed.</summary>
    public static class Input
    {
        static HashSet<KeyCode> _pending = new HashSet<KeyCode>(), _held = new HashSet<KeyCode>(), _up = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; set; }
        public static int touchCount => 0;
        /// <summary>
        /// With touchCount always 0, any index passed to GetTouch throws.
        /// </summary>
        public static Touch GetTouch(int index) => throw new ArgumentException("Index out of bounds.");
        public static bool GetKey(KeyCode key) => _held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => _held.Contains(key);
        public static bool GetKeyUp(KeyCode key) => _up.Contains(key);
        public static bool GetMouseButtonDown(int button) => false;

        public static void PressKey(KeyCode key) => _pending.Add(key);

        internal static void NextFrame()
        {
            _up = _held;
            _held = _pending;
            _pending = new HashSet<KeyCode>();
        }

        internal static void Reset()
        {
            _pending.Clear(); _held.Clear(); _up.Clear();
        }
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
    }

    public static class Random
    {
        static readonly System.Random _random = new System.Random();
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : _random.Next(minInclusive, maxExclusive);
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)_random.NextDouble() * (maxInclusive - minInclusive);
    }

    [Serializable]
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0, 0);
        public static Vector2 one => new Vector2(1, 1);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static bool operator ==(Vector2 a, Vector2 b) => a.x == b.x && a.y == b.y;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
        public override bool Equals(object o) => o is Vector2 v && v == this;
        public override int GetHashCode() => (x, y).GetHashCode();
        public override string ToString() => $"({x:F2}, {y:F2})";
    }

    [Serializable]
    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public Vector3(float x, float y) : this(x, y, 0) { }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static bool operator ==(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public static Vector3 LerpUnclamped(Vector3 a, Vector3 b, float t) => a + (b - a) * t;
        public override bool Equals(object o) => o is Vector3 v && v == this;
        public override int GetHashCode() => (x, y, z).GetHashCode();
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    [Serializable]
    public struct Vector2Int
    {
        public int x, y;
        public Vector2Int(int x, int y) { this.x = x; this.y = y; }
    }

    [Serializable]
    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }
        public static Color black => new Color(0, 0, 0);
        public static Color white => new Color(1, 1, 1);
        public static Color red => new Color(1, 0, 0);
        public static Color green => new Color(0, 1, 0);
        public static Color blue => new Color(0, 0, 1);
        public static Color clear => new Color(0, 0, 0, 0);
        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        public static bool operator ==(Color x, Color y) => x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a;
        public static bool operator !=(Color x, Color y) => !(x == y);
        public static Color LerpUnclamped(Color x, Color y, float t) =>
            new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
        public override bool Equals(object o) => o is Color c && c == this;
        public override int GetHashCode() => (r, g, b, a).GetHashCode();
        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    [Serializable]
    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    [Serializable]
    public struct Rect
    {
        [SerializeField] float m_X, m_Y, m_Width, m_Height;
        public Rect(float x, float y, float width, float height) { m_X = x; m_Y = y; m_Width = width; m_Height = height; }
        public float x { get => m_X; set => m_X = value; }
        public float y { get => m_Y; set => m_Y = value; }
        public float width { get => m_Width; set => m_Width = value; }
        public float height { get => m_Height; set => m_Height = value; }
        public Vector2 size => new Vector2(m_Width, m_Height);
        public bool Contains(Vector2 point) => point.x >= m_X && point.x < m_X + m_Width && point.y >= m_Y && point.y < m_Y + m_Height;
        public override string ToString() => $"(x:{m_X:F2}, y:{m_Y:F2}, width:{m_Width:F2}, height:{m_Height:F2})";
    }

    public class Camera : Behaviour
    {
        [SerializeField] Rect m_Rect = new Rect(0, 0, 1, 1);
        public Rect rect { get => m_Rect; set => m_Rect = value; }

        public static Camera main =>
            Engine.SceneObjects().Where(g => g.activeInHierarchy).Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Canvas : Behaviour
    {
        public bool pixelPerfect { get; set; }
        [SerializeField] RenderMode m_RenderMode;
        [SerializeField] Camera m_WorldCamera;
        public RenderMode renderMode { get => m_RenderMode; set => m_RenderMode = value; }
        public Camera worldCamera { get => m_WorldCamera; set => m_WorldCamera = value; }
    }

    public class CanvasGroup : Behaviour
    {
        [SerializeField] float m_Alpha = 1f;
        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
    }

    public static class GL
    {
        /// <summary>
        /// GL.Clear does nothing.
        /// </summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
    }

    public static class RectTransformUtility
    {
        /// <summary>Screen point relative to the rect's pivot, with the rect taken as centred on screen.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // cam is not used and the result is always true. Unity returns false when the point
            // cannot be mapped onto the rect's plane.
            localPoint = screenPoint - new Vector2(Screen.width / 2f, Screen.height / 2f) - (Vector2)rect.position;
            return true;
        }
    }

    public sealed class Animator : Behaviour
    {
        public string state { get; private set; }
        /// <summary>
        /// Play only records the state name, and no animation runs.
        /// </summary>
        public void Play(string stateName) => state = stateName;
    }

    public sealed class ParticleSystem : Component
    {
        /// <summary>
        /// IsAlive is always false, so a particle system never counts as playing.
        /// </summary>
        public bool IsAlive() => false;
    }

    // ---- assets: plain state ----

    public sealed class AudioClip : Object
    {
        [SerializeField] float m_Length;
        public float length { get => m_Length; internal set => m_Length = value; }
    }

    public enum AudioType { UNKNOWN = 0, AIFF = 2, MOD = 12, MPEG = 13, OGGVORBIS = 14, WAV = 20 }

    /// <summary>Keeps its clip, flags and time; the time runs on while it plays, and a clip that
    /// reaches its length stops (or starts over when looping). No sound is made.</summary>
    public sealed class AudioSource : Behaviour
    {
        static readonly List<AudioSource> _playing = new List<AudioSource>();
        static AudioSource() { Engine.OnFrame += Tick; Engine.ResetHooks += _playing.Clear; }

        [SerializeField] AudioClip m_Clip;
        [SerializeField] float m_Volume = 1f;
        [SerializeField] bool m_Loop, m_Mute;
        public AudioClip clip { get => m_Clip; set { if (m_Clip != value) time = 0; m_Clip = value; } }
        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
        public bool loop { get => m_Loop; set => m_Loop = value; }
        public bool mute { get => m_Mute; set => m_Mute = value; }
        /// <summary>
        /// pitch is fixed at 1 and can't be set, and the time runs on at exactly Time.deltaTime. In
        /// Unity, pitch is settable and changes playback speed.
        /// </summary>
        public float pitch => 1f;
        public float time { get; set; }
        public bool isPlaying => _playing.Contains(this);

        public void Play()
        {
            if (!_playing.Contains(this)) _playing.Add(this);
            if (m_Clip == null) _playing.Remove(this);
        }

        public void Stop() { _playing.Remove(this); time = 0; }
        public void Pause() => _playing.Remove(this);

        static void Tick()
        {
            foreach (var source in _playing.ToList())
            {
                if (!source || !source.m_Clip) { _playing.Remove(source); continue; }
                source.time += Time.deltaTime;
                if (source.time < source.m_Clip.length) continue;
                if (source.m_Loop) source.time = 0;
                else source.Stop();
            }
        }
    }

    public class Texture : Object
    {
        [SerializeField] internal int m_Width, m_Height;
        public int width => m_Width;
        public int height => m_Height;
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) { m_Width = width; m_Height = height; }
    }

    public static class ImageConversion
    {
        /// <summary>Reads the size from a PNG or JPEG header; the pixels are not decoded.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            if (data == null || data.Length < 24) return false;
            if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                tex.m_Width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
                tex.m_Height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
                return true;
            }
            for (var i = 2; data[0] == 0xFF && data[1] == 0xD8 && i + 9 < data.Length;)
            {
                if (data[i] != 0xFF) return false;
                var marker = data[i + 1];
                if (marker >= 0xC0 && marker <= 0xC3)
                {
                    tex.m_Height = data[i + 5] << 8 | data[i + 6];
                    tex.m_Width = data[i + 7] << 8 | data[i + 8];
                    return true;
                }
                i += 2 + (data[i + 2] << 8 | data[i + 3]);
            }
            return false;
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        /// <summary>
        /// The pivot and pixelsPerUnit are ignored, and the sprite only keeps its texture, rect and
        /// the texture's name.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { texture = texture, rect = rect, name = texture?.name };
    }

    public sealed class Material : Object
    {
        readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        public float GetFloat(string name) => _floats.TryGetValue(name, out var v) ? v : 0f;
        public void SetFloat(string name, float value) => _floats[name] = value;
    }

    /// <summary>Colours spread evenly over 0..1; with no colours it is white.</summary>
    [Serializable]
    public class Gradient
    {
        public Color[] colors = new Color[0];

        public Color Evaluate(float time)
        {
            if (colors.Length == 0) return Color.white;
            if (colors.Length == 1) return colors[0];
            var pos = Mathf.Clamp01(time) * (colors.Length - 1);
            var i = Math.Min((int)pos, colors.Length - 2);
            return Color.LerpUnclamped(colors[i], colors[i + 1], pos - i);
        }
    }

    [Serializable]
    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    /// <summary>Linear between its keys; with no keys it is the straight line from 0 to 1.</summary>
    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys = new Keyframe[0];
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public float Evaluate(float time)
        {
            if (keys.Length == 0) return time;
            if (time <= keys[0].time) return keys[0].value;
            for (var i = 1; i < keys.Length; i++)
                if (time <= keys[i].time)
                    return Mathf.Lerp(keys[i - 1].value, keys[i].value, (time - keys[i - 1].time) / (keys[i].time - keys[i - 1].time));
            return keys[keys.Length - 1].value;
        }
    }

    // ---- attributes ----

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class SpaceAttribute : Attribute { public SpaceAttribute(float height) { } }
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)] public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string fileName { get; set; } public string menuName { get; set; } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteAlways : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class InspectorNameAttribute : Attribute { public InspectorNameAttribute(string displayName) { } }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type m_Type;
        public RequireComponent(Type requiredComponent) { m_Type = requiredComponent; }
    }

    // ---- stored values ----

    /// <summary>Ints, floats and strings kept in one file under persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        static JObject _values;
        static PlayerPrefs() => Engine.ResetHooks += () => _values = null;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        static JObject Values => _values ??= File.Exists(FilePath) ? JObject.Parse(File.ReadAllText(FilePath)) : new JObject();

        static void Set(string key, JToken value)
        {
            Values[key] = value;
            // Every Set and DeleteKey writes the whole file at once. Unity keeps changes in memory
            // until PlayerPrefs.Save or quitting.
            File.WriteAllText(FilePath, Values.ToString());
        }

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Values[key]?.Type == JTokenType.Integer ? (int)Values[key] : defaultValue;
        public static float GetFloat(string key, float defaultValue) => Values[key]?.Type == JTokenType.Float ? (float)Values[key] : defaultValue;
        public static string GetString(string key, string defaultValue) => Values[key]?.Type == JTokenType.String ? (string)Values[key] : defaultValue;
        public static void SetInt(string key, int value) => Set(key, new JValue((long)value));
        public static void SetFloat(string key, float value) => Set(key, new JValue((double)value));
        public static void SetString(string key, string value) => Set(key, new JValue(value ?? ""));

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key)) File.WriteAllText(FilePath, Values.ToString());
        }
    }

    /// <summary>JSON of public and [SerializeField] fields, never properties; nested values only
    /// when their type is serializable, as Unity's serializer does.</summary>
    public static class JsonUtility
    {
        sealed class FieldsOnly : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
                Cloner.SerializedFields(objectType).Where(f => !f.FieldType.IsInterface && f.FieldType != typeof(object)
                    && (f.FieldType.IsSerializable || f.FieldType.IsArray || typeof(Object).IsAssignableFrom(f.FieldType)))
                    .Cast<MemberInfo>().ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                return property;
            }
        }

        static readonly JsonSerializerSettings _settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldsOnly(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        public static string ToJson(object obj) => obj == null ? "" : JsonConvert.SerializeObject(obj, _settings);

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default;
            T result;
            // As in Unity, text that is not JSON throws an ArgumentException.
            try { result = JsonConvert.DeserializeObject<T>(json, _settings); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message); }
            NoNulls(result, 0);
            return result;
        }

        /// <summary>Unity's serializer has no null for nested serializable classes, lists and
        /// arrays: a missing or null one comes back new and empty (to a depth of 10).</summary>
        static void NoNulls(object obj, int depth)
        {
            if (obj == null || depth > 10 || obj is string || obj.GetType().IsPrimitive) return;
            if (obj is IEnumerable items)
            {
                foreach (var item in items) NoNulls(item, depth + 1);
                return;
            }
            foreach (var f in Cloner.SerializedFields(obj.GetType()))
            {
                var type = f.FieldType;
                var value = f.GetValue(obj);
                if (value == null && type.IsArray) value = Array.CreateInstance(type.GetElementType(), 0);
                else if (value == null && type != typeof(string) && type.IsClass && !type.IsAbstract && type.IsSerializable
                    && !typeof(Object).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
                    value = Activator.CreateInstance(type);
                if (value != null) f.SetValue(obj, value);
                NoNulls(value, depth + 1);
            }
        }
    }
}
