// Stand-in for Unity's player loop (host-facing, not a Unity API): the host steps frames, registers scenes and sends application events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<AsyncOperation> operations = new List<AsyncOperation>();
        static readonly List<Component> startQueue = new List<Component>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly List<SceneLoad> sceneLoads = new List<SceneLoad>();
        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; internal set; }
        /// <summary>When true (default), Run makes each frame last deltaTime of real time, as on the device; when false frames run back to back.</summary>
        public static bool Paced = true;
        internal static string activeScene = "";

        /// <summary>Registers the builder that creates the GameObjects of the named scene.</summary>
        public static void RegisterScene(string name, Action builder) { scenes[name] = builder; }

        static readonly Dictionary<string, Action<GameObject>> prefabs = new Dictionary<string, Action<GameObject>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>Registers the builder that fills the prefab of that name (asset file name without extension) when a bundle loads it; like scenes, prefabs are not written.</summary>
        public static void RegisterPrefab(string name, Action<GameObject> builder) { prefabs[name] = builder; }
        // The objects the builder made belong to the asset, not to the scene.
        internal static void BuildPrefab(GameObject asset)
        {
            Action<GameObject> build;
            if (!prefabs.TryGetValue(asset.name, out build)) return;
            build(asset);
            foreach (var t in asset.GetComponentsInChildren<Transform>(true)) objects.Remove(t.gameObject);
        }

        /// <summary>Runs one frame: Start, FixedUpdate (once a frame), Update, coroutines, LateUpdate, end-of-frame coroutines, destroys, scene activation.</summary>
        public static void Step(float deltaTime = 1f / 30f)
        {
            var outer = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(mainThread);
            Time.Advance(deltaTime);
            foreach (var op in operations.ToArray()) if (op.Poll()) operations.Remove(op);
            RunStarts();
            // Unity calls FixedUpdate before Update, zero or more times a frame, once for each
            // fixed time step that has passed, but this stub calls it exactly once per Step,
            // whatever deltaTime is.
            foreach (var c in Live()) Invoke(c, "FixedUpdate");
            foreach (var c in Live()) Invoke(c, "Update");
            mainThread.Run();
            Coroutines.Tick(false);
            foreach (var c in Live()) Invoke(c, "LateUpdate");
            Coroutines.Tick(true);
            foreach (var d in destroyQueue.ToArray())
                if (Time.time >= d.Value) { destroyQueue.Remove(d); DestroyNow(d.Key); }
            ActivateScene();
            Input.EndFrame();
            SynchronizationContext.SetSynchronizationContext(outer);
        }

        // The main thread's context during a frame: an await begun in a frame resumes on the player loop, after Update of a later frame.
        static readonly MainThreadContext mainThread = new MainThreadContext();
        class MainThreadContext : SynchronizationContext
        {
            readonly List<Action> posted = new List<Action>();
            public override void Post(SendOrPostCallback d, object state) { lock (posted) posted.Add(() => d(state)); }
            internal void Clear() { lock (posted) posted.Clear(); }
            internal void Run()
            {
                Action[] batch;
                lock (posted) { batch = posted.ToArray(); posted.Clear(); }
                foreach (var a in batch)
                    try { a(); } catch (Exception e) { Debug.LogException(e); }
            }
        }

        /// <summary>Steps frames until <paramref name="until"/> is true (returns true), Application.Quit is called or maxFrames pass.</summary>
        public static bool Run(Func<bool> until, int maxFrames = 10000, float deltaTime = 1f / 30f)
        {
            var clock = Stopwatch.StartNew();
            for (int i = 0; i < maxFrames; i++)
            {
                if (until()) return true;
                if (QuitRequested) return false;
                Step(deltaTime);
                if (Paced)
                {
                    int wait = (int)((i + 1) * deltaTime * 1000f - clock.ElapsedMilliseconds);
                    if (wait > 0) Thread.Sleep(wait);
                }
            }
            return until();
        }

        public static void SendApplicationPause(bool paused) { foreach (var c in Live()) Invoke(c, "OnApplicationPause", paused); }
        public static void SendApplicationFocus(bool focus) { foreach (var c in Live()) Invoke(c, "OnApplicationFocus", focus); }
        public static void SendApplicationQuit() { foreach (var c in Live()) Invoke(c, "OnApplicationQuit"); }

        /// <summary>Destroys every object (DontDestroyOnLoad ones too) and clears coroutines, queues, time, input and the quit flag.</summary>
        public static void Reset()
        {
            foreach (var go in objects.Where(g => g.transform.parent == null).ToArray()) DestroyNow(go);
            objects.Clear(); operations.Clear(); startQueue.Clear(); destroyQueue.Clear(); sceneLoads.Clear();
            Coroutines.running.Clear(); mainThread.Clear();
            QuitRequested = false; activeScene = "";
            Time.Reset(); Input.EndFrame(); PlayerPrefs.Reload(); RenderTexture.active = null;
        }

        // Enabled components, on active objects, that have had Start.
        static IEnumerable<Component> Live()
        {
            foreach (var go in objects.ToArray())
                if (go.activeInHierarchy)
                    foreach (var c in go.components.ToArray())
                        if (c.started && c.isEnabledComponent && !c.destroyed && c.gameObject.activeInHierarchy) yield return c;
        }

        static void RunStarts()
        {
            while (startQueue.Count > 0)
            {
                var batch = startQueue.ToArray();
                startQueue.Clear();
                foreach (var c in batch)
                    if (!c.started && !c.destroyed && c.isEnabledComponent && c.gameObject.activeInHierarchy)
                    {
                        c.started = true;
                        Invoke(c, "Start");
                    }
            }
        }

        internal static void Wake(Component c)
        {
            if (!c.awoken) { c.awoken = true; Invoke(c, "Awake"); }
            if (c.isEnabledComponent && !c.destroyed && c.gameObject.activeInHierarchy) Enable(c);
        }

        internal static void Enable(Component c)
        {
            Invoke(c, "OnEnable");
            if (!c.started) startQueue.Add(c);
        }

        // The object's activeInHierarchy changed: wake/enable or disable its components and its active children.
        internal static void Activate(GameObject go, bool active)
        {
            foreach (var c in go.components.ToArray())
            {
                if (active) Wake(c);
                else
                {
                    if (c.awoken && c.isEnabledComponent) Invoke(c, "OnDisable");
                    if (c is MonoBehaviour) Coroutines.Stop(r => r.owner == c);
                }
            }
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) Activate(child.gameObject, active);
        }

        internal static void QueueDestroy(Object o, float t) { destroyQueue.Add(new KeyValuePair<Object, float>(o, Time.time + t)); }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            var go = o as GameObject;
            var comp = o as Component;
            // Unity refuses to destroy a Transform and logs an error, but in this stub a Transform
            // falls to the branch below and its whole GameObject is destroyed.
            if (go != null)
            {
                if (go.activeInHierarchy) Activate(go, false);
                go.transform.SetParentRaw(null);
                DestroyTree(go);
            }
            else if (comp is Transform) DestroyNow(comp.gameObject);
            else if (comp != null)
            {
                if (comp.gameObject.activeInHierarchy && comp.awoken && comp.isEnabledComponent) Invoke(comp, "OnDisable");
                if (comp.awoken) Invoke(comp, "OnDestroy");
                Coroutines.Stop(r => r.owner == comp);
                comp.gameObject.components.Remove(comp);
                comp.destroyed = true;
            }
            else o.destroyed = true;
        }

        static void DestroyTree(GameObject go)
        {
            foreach (var c in go.components.ToArray())
            {
                if (c.awoken) Invoke(c, "OnDestroy");
                Coroutines.Stop(r => r.owner == c);
            }
            foreach (var child in go.transform.children.ToArray()) DestroyTree(child.gameObject);
            foreach (var c in go.components) c.destroyed = true;
            go.destroyed = true;
            objects.Remove(go);
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            Dictionary<string, MethodInfo> byName;
            if (!methods.TryGetValue(type, out byName)) methods[type] = byName = new Dictionary<string, MethodInfo>();
            MethodInfo m;
            if (byName.TryGetValue(name, out m)) return m;
            for (var t = type; t != null && m == null && t != typeof(Component); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
            return byName[name] = m;
        }

        // Calls a Unity message by name as the engine does: exceptions are logged, a returned IEnumerator runs as a coroutine.
        internal static bool Invoke(Component c, string name, object arg = null)
        {
            var m = FindMethod(c.GetType(), name);
            if (m == null) return false;
            try
            {
                var r = m.Invoke(c, m.GetParameters().Length == 1 ? new[] { arg } : null);
                // Unity runs only some messages, such as Start, as coroutines and rejects an
                // Update, LateUpdate or FixedUpdate that returns IEnumerator, but here any message
                // returning an IEnumerator starts a new coroutine, so such an Update starts one
                // every frame.
                if (r is IEnumerator && c is MonoBehaviour) ((MonoBehaviour)c).StartCoroutine((IEnumerator)r);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return true;
        }

        class Deferred : AsyncOperation
        {
            internal Action action;
            internal override bool Poll() { action(); Complete(); return true; }
        }
        internal static void NextFrame(Action action) { operations.Add(new Deferred { action = action }); }

        class SceneLoad : AsyncOperation
        {
            internal string name;
            internal bool additive;
            internal override bool Poll() { return false; }
        }

        internal static AsyncOperation LoadScene(string name, bool additive)
        {
            if (!scenes.ContainsKey(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            var op = new SceneLoad { name = name, additive = additive };
            sceneLoads.Add(op);
            return op;
        }

        // Scene loads progress to 0.9 over frames, wait for allowSceneActivation, then replace the scene.
        static void ActivateScene()
        {
            if (sceneLoads.Count == 0) return;
            var op = sceneLoads[0];
            // Unity's load time depends on the scene's content, but here each load gains 0.3 per
            // call, clamped to 0.9, so it activates on the fourth call of ActivateScene at the
            // earliest (0.3, 0.6, 0.9, then activation).
            if (op.progress < 0.9f) { op.SetProgress(Mathf.Min(0.9f, op.progress + 0.3f)); return; }
            if (!op.allowSceneActivation) return;
            sceneLoads.RemoveAt(0);
            if (!op.additive)
                foreach (var go in objects.Where(g => g.transform.parent == null && !g.dontDestroyOnLoad).ToArray()) DestroyNow(go);
            activeScene = op.name;
            scenes[op.name]();
            op.Complete();
        }
    }
}
