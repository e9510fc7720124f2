// Stand-in for the Unity engine's player loop: the host side of stubs/Unity. Unity itself does not
// run here, so this class does the engine's part: it keeps the scene's objects, calls the
// MonoBehaviour messages, runs coroutines, Invoke timers and async continuations frame by frame,
// destroys objects at the end of a frame and builds the scenes that the host registered. The host
// (player/ or a test) calls Reset, RegisterScene, LoadScene and Step.
using System;
using System.Collections;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;

namespace UnityStandIn
{
    public static class Engine
    {
        static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>();
        internal static readonly List<GameObject> Roots = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour owner, string method, float time)> _invokes = new List<(MonoBehaviour, string, float)>();
        static readonly List<(UnityEngine.Object obj, float time)> _destroyQueue = new List<(UnityEngine.Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> _messages = new Dictionary<(Type, string), MethodInfo>();
        static readonly Stopwatch _clock = new Stopwatch();
        static MainThreadContext _context;
        static string _pendingScene;
        internal static int Loading;

        /// <summary>Called once a frame after LateUpdate (tweens, asset loads, video and audio clocks).</summary>
        public static event Action OnFrame;
        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; internal set; }
        public static string ActiveScene { get; private set; }
        public static TextWriter LogWriter = Console.Error;
        public static string PersistentDataPath;

        /// <summary>Forgets every object, scene, timer and stored value: a fresh start of the player.</summary>
        public static void Reset(string persistentDataPath = null)
        {
            foreach (var root in Roots.ToList()) DestroyNow(root);
            Roots.Clear(); Behaviours.Clear(); Coroutines.Clear(); _invokes.Clear(); _destroyQueue.Clear();
            _scenes.Clear();
            _pendingScene = null; ActiveScene = null; QuitRequested = false; Loading = 0;
            Time.Reset();
            Input.Reset();
            _clock.Restart();
            PersistentDataPath = persistentDataPath ?? Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "unity-standin", "player");
            Directory.CreateDirectory(PersistentDataPath);
            ResetHooks?.Invoke();
            _context = new MainThreadContext();
            SynchronizationContext.SetSynchronizationContext(_context);
        }

        /// <summary>Lets the other parts of the stand-in drop their state on Reset.</summary>
        internal static event Action ResetHooks;

        internal static float RealTime => (float)_clock.Elapsed.TotalSeconds;

        public static void RegisterScene(string name, Action build) => _scenes[name] = build;

        /// <summary>Loads a scene now (the host's first scene); SceneManager.LoadScene waits for the end of the frame.</summary>
        public static void LoadScene(string name)
        {
            foreach (var root in Roots.Where(r => !r.m_KeepOnLoad).ToList()) DestroyNow(root);
            if (!_scenes.TryGetValue(name, out var build))
                throw new InvalidOperationException("Scene '" + name + "' couldn't be loaded: the host registered no such scene.");
            ActiveScene = name;
            Build(build);
        }

        internal static void RequestScene(string name) => _pendingScene = name;

        /// <summary>
        /// Runs a builder as a scene load: objects made inside it get no messages until it ends,
        /// then every active object in the scene is woken (Awake, OnEnable), as after deserializing.
        /// </summary>
        public static void Build(Action build)
        {
            Loading++;
            try { build(); }
            finally { Loading--; }
            if (Loading == 0)
                foreach (var root in Roots.ToList()) Activate(root);
        }

        /// <summary>A prefab: an object outside the scene, never woken, that Instantiate copies.</summary>
        public static GameObject NewPrefab(string name)
        {
            var go = new GameObject(name);
            Roots.Remove(go);
            go.m_IsAsset = true;
            return go;
        }

        public static IEnumerable<GameObject> SceneObjects()
        {
            foreach (var root in Roots.ToList())
                foreach (var go in Walk(root)) yield return go;
        }

        internal static IEnumerable<GameObject> Walk(GameObject go)
        {
            yield return go;
            foreach (var child in go.transform.m_Children.ToList())
                foreach (var g in Walk(child.gameObject)) yield return g;
        }

        /// <summary>One frame of the player loop, dt seconds after the last.</summary>
        public static void Step(float dt)
        {
            Time.Advance(dt);
            Input.NextFrame();
            // Unlike Unity's player loop, a frame here runs no FixedUpdate, physics, rendering or
            // OnGUI step; it goes straight from advancing time and input to Start and Update.
            foreach (var b in Behaviours.ToList())
                if (!b.m_Started && b.m_Awoken && b.isActiveAndEnabled && !b.m_Destroyed)
                {
                    b.m_Started = true;
                    var result = Call(b, "Start");
                    if (result is IEnumerator routine) b.StartCoroutine(routine);
                }
            foreach (var b in Behaviours.ToList())
                if (b.m_Started && b.isActiveAndEnabled && !b.m_Destroyed) Call(b, "Update");
            ResumeCoroutines(false);
            foreach (var inv in _invokes.ToList())
                if (inv.time <= Time.time)
                {
                    _invokes.Remove(inv);
                    if (!inv.owner.m_Destroyed) CallMethod(inv.owner, inv.method);
                }
            foreach (var b in Behaviours.ToList())
                if (b.m_Started && b.isActiveAndEnabled && !b.m_Destroyed) Call(b, "LateUpdate");
            OnFrame?.Invoke();
            _context.Pump();
            ResumeCoroutines(true);
            foreach (var d in _destroyQueue.ToList())
                if (d.time <= Time.time)
                {
                    _destroyQueue.Remove(d);
                    DestroyNow(d.obj);
                }
            if (_pendingScene != null)
            {
                var name = _pendingScene;
                _pendingScene = null;
                LoadScene(name);
            }
        }

        // ---- messages ----

        static MethodInfo FindMessage(Type type, string name)
        {
            if (_messages.TryGetValue((type, name), out var found)) return found;
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
                if (found != null) break;
            }
            _messages[(type, name)] = found;
            return found;
        }

        /// <summary>Calls a message if the behaviour declares it; an exception is logged and the frame goes on.</summary>
        internal static object Call(MonoBehaviour b, string message)
        {
            var method = FindMessage(b.GetType(), message);
            if (method == null) return null;
            try { return method.Invoke(b, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            return null;
        }

        internal static void CallMethod(MonoBehaviour b, string name)
        {
            var method = FindMessage(b.GetType(), name);
            if (method == null) { Debug.LogError("Trying to Invoke method: " + b.GetType().Name + "." + name + " couldn't be called."); return; }
            try { method.Invoke(b, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        internal static void AddInvoke(MonoBehaviour b, string method, float delay) => _invokes.Add((b, method, Time.time + delay));
        internal static void CancelInvoke(MonoBehaviour b, string method) =>
            _invokes.RemoveAll(i => i.owner == (object)b && (method == null || i.method == method));

        // ---- activation ----

        internal static bool InScene(GameObject go)
        {
            var root = go.transform.root.gameObject;
            return !root.m_IsAsset && Roots.Contains(root);
        }

        /// <summary>Wakes what has become active: Awake once, then OnEnable for enabled behaviours.</summary>
        internal static void Activate(GameObject go)
        {
            if (Loading > 0 || go.m_Destroyed || !go.activeInHierarchy || !InScene(go)) return;
            foreach (var c in go.m_Components.ToList())
            {
                if (!(c is MonoBehaviour b) || b.m_Destroyed || !go.activeInHierarchy) continue;
                if (!b.m_Awoken)
                {
                    b.m_Awoken = true;
                    Call(b, "Awake");
                }
                if (b.enabled && !b.m_OnEnabled && go.activeInHierarchy)
                {
                    b.m_OnEnabled = true;
                    Call(b, "OnEnable");
                }
            }
            foreach (var child in go.transform.m_Children.ToList()) Activate(child.gameObject);
        }

        /// <summary>Calls OnDisable where the object has gone inactive, and stops its coroutines.</summary>
        internal static void Deactivate(GameObject go)
        {
            foreach (var child in go.transform.m_Children.ToList()) Deactivate(child.gameObject);
            foreach (var c in go.m_Components.ToList())
            {
                if (!(c is MonoBehaviour b)) continue;
                if (b.m_OnEnabled && !go.activeInHierarchy)
                {
                    b.m_OnEnabled = false;
                    Call(b, "OnDisable");
                }
                if (!go.activeInHierarchy) StopCoroutines(b, null);
            }
        }

        internal static void Register(MonoBehaviour b) => Behaviours.Add(b);

        /// <summary>Wakes a component added at run time to an active object.</summary>
        internal static void Added(Component c)
        {
            if (c is MonoBehaviour b && Loading == 0 && c.gameObject.activeInHierarchy && InScene(c.gameObject))
            {
                b.m_Awoken = true;
                Call(b, "Awake");
                if (b.enabled && !b.m_Destroyed)
                {
                    b.m_OnEnabled = true;
                    Call(b, "OnEnable");
                }
            }
        }

        // ---- destruction ----

        internal static void QueueDestroy(UnityEngine.Object obj, float delay)
        {
            if (obj is null) return;
            _destroyQueue.Add((obj, Time.time + delay));
        }

        internal static void DestroyNow(UnityEngine.Object obj)
        {
            if (obj is null || obj.m_Destroyed) return;
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.m_Children.ToList()) DestroyNow(child.gameObject);
                foreach (var c in go.m_Components.ToList()) DestroyComponent(c);
                go.m_Destroyed = true;
                go.transform.m_Destroyed = true;
                go.transform.m_Parent?.m_Children.Remove(go.transform);
                Roots.Remove(go);
            }
            else if (obj is Transform t)
            {
                Debug.LogError("Destroying the transform component is not allowed; destroying its GameObject instead would be needed.");
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.gameObject.m_Components.Remove(c);
            }
            else obj.m_Destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c.m_Destroyed || c is Transform) return;
            if (c is MonoBehaviour b)
            {
                if (b.m_OnEnabled)
                {
                    b.m_OnEnabled = false;
                    Call(b, "OnDisable");
                }
                StopCoroutines(b, null);
                CancelInvoke(b, null);
                if (b.m_Awoken) Call(b, "OnDestroy");
                Behaviours.Remove(b);
            }
            c.m_Destroyed = true;
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { m_Owner = owner, m_Routine = routine };
            co.m_Stack.Push(routine);
            Coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var co in Coroutines.ToList())
                if (co.m_Owner == (object)owner && (which == null || which(co)))
                {
                    co.m_Done = true;
                    Coroutines.Remove(co);
                }
        }

        static bool Ready(Coroutine co, bool endOfFrame)
        {
            switch (co.m_Wait)
            {
                case WaitForEndOfFrame _: return endOfFrame;
                case WaitForSeconds w: return !endOfFrame && Time.time >= co.m_WaitUntil;
                case Coroutine other: return !endOfFrame && other.m_Done;
                case AsyncOperation op: return !endOfFrame && op.isDone;
                default: return !endOfFrame;
            }
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (var co in Coroutines.ToList())
            {
                if (co.m_Done || !endOfFrame && co.m_StartFrame == Time.frameCount) continue;
                if (co.m_Owner.m_Destroyed) { co.m_Done = true; Coroutines.Remove(co); continue; }
                if (Ready(co, endOfFrame)) Advance(co);
            }
        }

        static void Advance(Coroutine co)
        {
            co.m_Wait = null;
            co.m_StartFrame = Time.frameCount;
            while (!co.m_Done)
            {
                if (co.m_Stack.Count == 0) { Finish(co); return; }
                var top = co.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(co);
                    return;
                }
                if (co.m_Done) return;
                if (!moved) { co.m_Stack.Pop(); continue; }
                var current = top.Current;
                switch (current)
                {
                    case WaitForSeconds w:
                        co.m_Wait = w; co.m_WaitUntil = Time.time + w.m_Seconds; return;
                    case Coroutine other:
                        if (other.m_Done) continue;
                        co.m_Wait = other; return;
                    case AsyncOperation op:
                        if (op.isDone) continue;
                        co.m_Wait = op; return;
                    case IEnumerator nested:
                        co.m_Stack.Push(nested); continue;
                    default:
                        co.m_Wait = current; return;
                }
            }
        }

        static void Finish(Coroutine co)
        {
            co.m_Done = true;
            Coroutines.Remove(co);
        }

        /// <summary>Keeps async continuations on the main thread, run once a frame, as Unity's context does.</summary>
        sealed class MainThreadContext : SynchronizationContext
        {
            readonly Queue<(SendOrPostCallback, object)> _queue = new Queue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (_queue) _queue.Enqueue((d, state));
            }

            /// <summary>
            /// Send only queues the callback and returns at once, so it runs at the next Pump;
            /// Unity's context instead runs it straight away when called on the main thread and
            /// otherwise blocks the caller until it has run.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) => Post(d, state);

            public void Pump()
            {
                while (true)
                {
                    (SendOrPostCallback d, object state) item;
                    lock (_queue)
                    {
                        if (_queue.Count == 0) return;
                        item = _queue.Dequeue();
                    }
                    try { item.d(item.state); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }
    }
}
