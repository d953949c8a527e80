// Stand-in for the Unity engine's player loop and scene management (UnityEngine), written for this game's scripts.
// The host and the tests drive it: Start loads level 0 (or the level named), RunFrame runs one frame of 1/60 s.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    // What a build gives the engine: its level list and its asset table. Implemented by the game.
    public interface IGameBuild
    {
        string[] Levels { get; }
        void BuildLevel(string levelName);
        Object LoadAsset(string path, Type type);
    }

    public static class EngineHost
    {
        internal static IGameBuild s_build;
        internal static string s_dataPath = "", s_resourcesPath = "";
        static List<GameObject> s_gos = new List<GameObject>();
        static List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        static readonly List<WeakReference<Object>> s_plain = new List<WeakReference<Object>>();
        static int s_plainPrune = 1024;
        static int s_prefabDepth;
        static bool s_building;
        static List<Component> s_deferred = new List<Component>();
        static List<Coroutine> s_coroutines = new List<Coroutine>();
        static List<InvokeEntry> s_invokes = new List<InvokeEntry>();
        static List<KeyValuePair<Object, double>> s_destroyQueue = new List<KeyValuePair<Object, double>>();
        static readonly List<Exception> s_exceptions = new List<Exception>();
        static bool s_quit, s_dirty;
        static int s_frames;
        static double s_fixedAccum;
        internal static int s_pendingLevel = -1;
        internal static List<AsyncOperation> s_pendingOps = new List<AsyncOperation>();
        static Action<float> s_physicsStep;
        static Action s_guiEndFrame;
        static readonly List<Action> s_resets = new List<Action>();

        class InvokeEntry { public MonoBehaviour mb; public string name; public double time; public float repeat; }

        // ================= public contract =================
        public static void Start(IGameBuild build, string dataPath, string resourcesPath, string firstLevel = null)
        {
            // Scene objects of an earlier run count as destroyed (game statics that still hold them see null).
            if (s_build != null)
                foreach (var go in s_gos)
                    if (!go.m_isAsset) { go.m_destroyed = true; foreach (var c in go.m_components) c.m_destroyed = true; }
            s_build = build;
            s_dataPath = dataPath ?? ""; s_resourcesPath = resourcesPath ?? "";
            s_gos = new List<GameObject>(); s_behaviours = new List<MonoBehaviour>();
            lock (s_plain) s_plain.Clear();
            s_prefabDepth = 0; s_building = false; s_deferred = new List<Component>();
            s_coroutines = new List<Coroutine>(); s_invokes = new List<InvokeEntry>();
            s_destroyQueue = new List<KeyValuePair<Object, double>>();
            s_exceptions.Clear();
            s_quit = false; s_frames = 0; s_fixedAccum = 0; s_pendingLevel = -1; s_pendingOps = new List<AsyncOperation>();
            Time.Reset(); Input.Reset(); Application.Reset(); Resources.Reset(); Network.Reset();
            PlayerPrefs.Load();
            FindHooks();
            foreach (var reset in s_resets) reset();
            if (build.Levels != null && build.Levels.Length > 0) LoadLevelNow(Math.Max(0, Array.IndexOf(build.Levels, firstLevel)), false);
        }

        public static void RunFrame()
        {
            if (s_quit || s_build == null) return;
            s_frames++;
            Time.m_frameCount = s_frames;
            // Each frame advances game time by exactly 1/60 s times Time.timeScale, however much
            // real time has passed, unlike Unity, whose deltaTime follows the measured frame time;
            // at timeScale 1, sixty RunFrame calls bring Time.time to 1.0.
            float dt = (1f / 60f) * Time.timeScale;
            Time.m_deltaTime = dt;
            Time.m_time += dt;
            Input.BeginFrame();

            RunStarts();

            s_fixedAccum = Math.Min(s_fixedAccum + dt, 1.0 / 3.0);
            float fdt = Time.fixedDeltaTime;
            while (fdt > 0f && s_fixedAccum >= fdt - 1e-7)
            {
                s_fixedAccum -= fdt;
                Time.m_fixedTime += fdt;
                Time.m_inFixed = true;
                try
                {
                    Broadcast(m => m.FixedUpdate);
                    if (s_physicsStep != null) Guard(() => s_physicsStep(fdt));
                    ResumeCoroutines(Coroutine.Wait.Fixed);
                }
                finally { Time.m_inFixed = false; }
            }
            Time.m_fixedTime = Math.Max(Time.m_fixedTime, Time.m_time - s_fixedAccum);

            Broadcast(m => m.Update);
            ResumeCoroutines(Coroutine.Wait.Frame);
            RunInvokes();
            Broadcast(m => m.LateUpdate);
            // OnGUI runs once per frame here with no event dispatch, unlike Unity, which calls it
            // at least twice per frame (layout and repaint) and again for each input event.
            Broadcast(m => m.OnGUI);
            ResumeCoroutines(Coroutine.Wait.EndOfFrame);
            if (s_guiEndFrame != null) Guard(s_guiEndFrame);
            RunDestroys();
            if (s_pendingLevel >= 0) LoadLevelNow(s_pendingLevel, true);
        }

        public static void RunFrames(int n) { for (int i = 0; i < n && !s_quit; i++) RunFrame(); }
        public static void RunSeconds(float seconds) => RunFrames((int)Math.Ceiling(seconds * 60f - 1e-4));
        public static bool HasQuit => s_quit;
        public static int FrameCount => s_frames;
        public static IEnumerable<GameObject> SceneObjects() => SceneGameObjects();
        // Exceptions thrown by the game's scripts during messages/coroutines (logged and swallowed, as Unity does).
        public static IReadOnlyList<Exception> Exceptions => s_exceptions;

        public static IDisposable PrefabScope() { s_prefabDepth++; return new ScopeEnd(); }
        sealed class ScopeEnd : IDisposable
        {
            bool done;
            public void Dispose() { if (!done) { done = true; s_prefabDepth--; } }
        }

        // ================= registry =================
        internal static void RegisterPlain(Object o)
        {
            lock (s_plain)
            {
                s_plain.Add(new WeakReference<Object>(o));
                if (s_plain.Count > s_plainPrune)
                {
                    s_plain.RemoveAll(w => !w.TryGetTarget(out var t) || t.m_destroyed);
                    s_plainPrune = Math.Max(1024, s_plain.Count * 2);
                }
            }
        }

        internal static void Register(GameObject go)
        {
            if (s_prefabDepth > 0) go.m_isAsset = true;
            s_gos.Add(go);
        }

        // A new GameObject (or a fresh clone) is complete: its components get their Awake.
        internal static void Created(GameObject go)
        {
            foreach (var c in go.m_components.ToArray()) if (!(c is Transform)) ComponentAdded(c);
        }

        internal static void ComponentAdded(Component c)
        {
            GameObject go = c.m_gameObject;
            if (go.m_isAsset) return;
            if (c is MonoBehaviour mb) s_behaviours.Add(mb);
            if (s_building) { c.m_pendingAwake = true; s_deferred.Add(c); return; }
            AwakeComponent(c);
            if (c is MonoBehaviour m2) SendEnable(m2);
        }

        static void AwakeComponent(Component c)
        {
            if (c.m_destroyed || c.m_awoken || !c.m_gameObject.m_active || c.m_gameObject.m_isAsset) return;
            c.m_awoken = true;
            if (c is MonoBehaviour mb) CallMessage(mb, "Awake");
            else Guard(c.EngineAwake);
        }

        static void SendEnable(MonoBehaviour mb)
        {
            if (mb.m_destroyed || !mb.m_awoken || mb.m_enableSent || !mb.m_enabled || !mb.m_gameObject.m_active) return;
            mb.m_enableSent = true;
            CallMessage(mb, "OnEnable");
        }

        static void SendDisable(MonoBehaviour mb)
        {
            if (!mb.m_enableSent) return;
            mb.m_enableSent = false;
            CallMessage(mb, "OnDisable");
        }

        internal static void ActiveChanged(GameObject go)
        {
            if (go.m_isAsset) return;
            var comps = go.m_components.ToArray();
            if (go.m_active)
            {
                foreach (var c in comps) if (!c.m_pendingAwake && !(c is Transform)) { AwakeComponent(c); if (c is MonoBehaviour mb) SendEnable(mb); }
            }
            else
            {
                foreach (var c in comps)
                    if (c is MonoBehaviour mb && !mb.m_destroyed) { SendDisable(mb); StopCoroutines(mb, null); }
            }
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (mb.m_gameObject == null || mb.m_gameObject.m_isAsset || mb.m_pendingAwake) return;
            if (mb.m_enabled) SendEnable(mb); else SendDisable(mb);
        }

        internal static IEnumerable<GameObject> SceneGameObjects()
        {
            var list = new List<GameObject>();
            foreach (var go in s_gos) if (!go.m_destroyed && !go.m_isAsset) list.Add(go);
            return list;
        }

        // Components (or GameObjects) of a type. all: also assets, inactive objects and plain objects.
        internal static IEnumerable<Object> FindAll(Type type, bool all, bool firstOnly)
        {
            var result = new List<Object>();
            bool wantGo = type.IsAssignableFrom(typeof(GameObject));
            foreach (var go in s_gos.ToArray())
            {
                if (go.m_destroyed || (!all && (go.m_isAsset || !go.m_active))) continue;
                if (wantGo) { result.Add(go); if (firstOnly) return result; }
                foreach (var c in go.m_components)
                    if (!c.m_destroyed && type.IsInstanceOfType(c)) { result.Add(c); if (firstOnly) return result; }
            }
            if (all)
                lock (s_plain)
                    foreach (var w in s_plain)
                        if (w.TryGetTarget(out var o) && !o.m_destroyed && type.IsInstanceOfType(o)) result.Add(o);
            return result;
        }

        internal static Object[] ToArray(Type type, IEnumerable<Object> items)
        {
            var l = new List<Object>(items);
            Array a = typeof(Object).IsAssignableFrom(type) ? Array.CreateInstance(type, l.Count) : new Object[l.Count];
            for (int i = 0; i < l.Count; i++) a.SetValue(l[i], i);
            return (Object[])a;
        }

        // Live components of a type on active scene objects (for the other engine parts, e.g. physics).
        internal static List<T> ActiveComponents<T>() where T : Component
        {
            var l = new List<T>();
            foreach (var go in s_gos)
                if (!go.m_destroyed && !go.m_isAsset && go.m_active)
                    foreach (var c in go.m_components) if (!c.m_destroyed && c is T t) l.Add(t);
            return l;
        }

        // ================= messages =================
        sealed class Messages { public MethodInfo FixedUpdate, Update, LateUpdate, OnGUI; }
        static readonly Dictionary<Type, Messages> s_msgCache = new Dictionary<Type, Messages>();
        static readonly Dictionary<(Type, string, int), MethodInfo> s_methodCache = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo FindMethod(Type t, string name, int argc)
        {
            var key = (t, name, argc);
            lock (s_methodCache)
            {
                if (s_methodCache.TryGetValue(key, out var m)) return m;
                for (Type x = t; x != null && x != typeof(MonoBehaviour) && x != typeof(ScriptableObject) && x != typeof(object) && m == null; x = x.BaseType)
                    foreach (var mi in x.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (mi.Name == name && mi.GetParameters().Length == argc && !mi.ContainsGenericParameters) { m = mi; break; }
                s_methodCache[key] = m;
                return m;
            }
        }

        static Messages MessagesOf(Type t)
        {
            if (s_msgCache.TryGetValue(t, out var m)) return m;
            m = new Messages
            {
                FixedUpdate = FindMethod(t, "FixedUpdate", 0),
                Update = FindMethod(t, "Update", 0),
                LateUpdate = FindMethod(t, "LateUpdate", 0),
                OnGUI = FindMethod(t, "OnGUI", 0),
            };
            s_msgCache[t] = m;
            return m;
        }

        internal static object Invoke(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null); }
            catch (Exception e) { LogException(e); return null; }
        }

        internal static void Guard(Action a)
        {
            try { a(); } catch (Exception e) { LogException(e); }
        }

        internal static void LogException(Exception e)
        {
            s_exceptions.Add(e);
            Console.WriteLine(e.GetType().Name + ": " + e.Message + Environment.NewLine + e.StackTrace);
        }

        internal static object CallMessage(object target, string name, params object[] args)
        {
            var m = FindMethod(target.GetType(), name, args.Length);
            return m == null ? null : Invoke(target, m, args.Length == 0 ? null : args);
        }

        // SendMessage: a one-argument method when a value is given and one exists, else a parameterless one.
        internal static bool Send(MonoBehaviour mb, string name, object value, bool allowNoArg)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, 1);
            if (m != null) { Invoke(mb, m, new[] { value }); return true; }
            m = FindMethod(mb.GetType(), name, 0);
            if (m != null) { Invoke(mb, m, null); return true; }
            return false;
        }

        static bool Runs(MonoBehaviour mb) => !mb.m_destroyed && mb.m_started && mb.m_enabled && mb.m_gameObject.m_active;

        static void Broadcast(Func<Messages, MethodInfo> pick)
        {
            foreach (var mb in s_behaviours.ToArray())
            {
                if (!Runs(mb)) continue;
                var m = pick(MessagesOf(mb.GetType()));
                if (m != null) Invoke(mb, m, null);
            }
        }

        static void RunStarts()
        {
            foreach (var mb in s_behaviours.ToArray())
            {
                if (mb.m_started || mb.m_destroyed || !mb.m_awoken || !mb.m_enabled || !mb.m_gameObject.m_active) continue;
                mb.m_started = true;
                var m = FindMethod(mb.GetType(), "Start", 0);
                if (m == null) continue;
                if (Invoke(mb, m, null) is IEnumerator e) StartCoroutine(mb, e, "Start");
            }
        }

        // ================= coroutines =================
        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string name)
        {
            if (routine == null) return null;
            if (mb.m_destroyed || !mb.m_gameObject.m_active || mb.m_gameObject.m_isAsset)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { m_routine = routine, m_owner = mb };
            s_coroutines.Add(co);
            Step(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            if (co.m_done) return;
            bool more;
            try { more = co.m_routine.MoveNext(); }
            catch (Exception e) { LogException(e); more = false; }
            if (co.m_done) return;
            if (!more) { Finish(co); return; }
            object y = co.m_routine.Current;
            co.m_frame = s_frames + 1;
            co.m_op = null;
            switch (y)
            {
                case WaitForSeconds w: co.m_wait = Coroutine.Wait.Seconds; co.m_until = Time.m_time + w.m_Seconds; break;
                case WaitForFixedUpdate _: co.m_wait = Coroutine.Wait.Fixed; break;
                case WaitForEndOfFrame _: co.m_wait = Coroutine.Wait.EndOfFrame; break;
                case Coroutine c when !c.m_done:
                    co.m_wait = Coroutine.Wait.Routine;
                    (c.m_waiters ??= new List<Coroutine>()).Add(co);
                    break;
                case AsyncOperation op: co.m_wait = Coroutine.Wait.Async; co.m_op = op; break;
                default: co.m_wait = Coroutine.Wait.Frame; break;
            }
        }

        static void Finish(Coroutine co)
        {
            co.m_done = true;
            s_dirty = true;
            if (co.m_waiters == null) return;
            foreach (var w in co.m_waiters) if (!w.m_done && w.m_wait == Coroutine.Wait.Routine) Step(w);
        }

        static void ResumeCoroutines(Coroutine.Wait kind)
        {
            foreach (var co in s_coroutines.ToArray())
            {
                if (co.m_done) continue;
                if (co.m_owner.m_destroyed) { co.m_done = true; s_dirty = true; continue; }
                bool go = false;
                switch (co.m_wait)
                {
                    case Coroutine.Wait.Frame: go = kind == Coroutine.Wait.Frame && s_frames >= co.m_frame; break;
                    case Coroutine.Wait.Seconds: go = kind == Coroutine.Wait.Frame && s_frames >= co.m_frame && Time.m_time >= co.m_until - 1e-6; break;
                    case Coroutine.Wait.Async: go = kind == Coroutine.Wait.Frame && co.m_op.m_done; break;
                    case Coroutine.Wait.Fixed: go = kind == Coroutine.Wait.Fixed; break;
                    case Coroutine.Wait.EndOfFrame: go = kind == Coroutine.Wait.EndOfFrame; break;
                }
                if (go) Step(co);
            }
            if (s_dirty) { s_coroutines.RemoveAll(c => c.m_done); s_dirty = false; }
        }

        /// <summary>
        /// The name argument is ignored, so every live coroutine of the behaviour stops; in Unity,
        /// stopping by method name ends only the coroutines started under that name.
        /// </summary>
        internal static void StopCoroutines(MonoBehaviour mb, string name)
        {
            foreach (var co in s_coroutines) if (co.m_owner == (object)mb && !co.m_done) { co.m_done = true; s_dirty = true; }
        }

        // ================= invoke =================
        internal static void AddInvoke(MonoBehaviour mb, string name, float time, float repeat)
            => s_invokes.Add(new InvokeEntry { mb = mb, name = name, time = Time.m_time + time, repeat = repeat });
        internal static void CancelInvoke(MonoBehaviour mb, string name)
            => s_invokes.RemoveAll(e => e.mb == (object)mb && (name == null || e.name == name));

        static void RunInvokes()
        {
            foreach (var e in s_invokes.ToArray())
            {
                if (!s_invokes.Contains(e)) continue;
                if (e.mb.m_destroyed) { s_invokes.Remove(e); continue; }
                if (Time.m_time < e.time - 1e-6) continue;
                if (e.repeat > 0f) e.time += e.repeat; else s_invokes.Remove(e);
                var m = FindMethod(e.mb.GetType(), e.name, 0);
                if (m != null) Invoke(e.mb, m, null);
                else Debug.LogError("Trying to Invoke method: " + e.mb.GetType().Name + "." + e.name + " couldn't be called.");
            }
        }

        // ================= destroy =================
        internal static void ScheduleDestroy(Object obj, float t)
            => s_destroyQueue.Add(new KeyValuePair<Object, double>(obj, t > 0f ? Time.m_time + t : -1));

        static void RunDestroys()
        {
            if (s_destroyQueue.Count == 0) return;
            var now = new List<Object>();
            s_destroyQueue.RemoveAll(p => { if (p.Value <= Time.m_time + 1e-6) { now.Add(p.Key); return true; } return false; });
            foreach (var o in now) DestroyNow(o);
            Compact();
        }

        internal static void DestroyNow(Object o)
        {
            if (o == null) return;
            if (o is GameObject go) DestroyGameObject(go);
            else if (o is Transform) Debug.LogError("Destroying the transform component is not allowed.");
            else if (o is Component c) { DestroyComponent(c); RemoveRef(c.m_gameObject.m_components, c); }
            else o.m_destroyed = true;
        }

        internal static void RemoveRef<T>(List<T> list, T item) where T : class
        {
            int i = list.FindIndex(x => ReferenceEquals(x, item));
            if (i >= 0) list.RemoveAt(i);
        }

        static void DestroyGameObject(GameObject go)
        {
            if (go.m_destroyed) return;
            foreach (var ch in go.transform.m_children.ToArray()) DestroyGameObject(ch.gameObject);
            foreach (var c in go.m_components.ToArray()) DestroyComponent(c);
            go.m_destroyed = true;
            var p = go.transform.m_parent;
            if (p != null) { RemoveRef(p.m_children, go.transform); go.transform.m_parent = null; }
            s_dirty = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c.m_destroyed) return;
            if (c is MonoBehaviour mb)
            {
                if (mb.m_gameObject.m_active) SendDisable(mb);
                if (mb.m_awoken) CallMessage(mb, "OnDestroy");
                StopCoroutines(mb, null);
                CancelInvoke(mb, null);
            }
            else if (!(c is Transform)) Guard(c.EngineDestroy);
            c.m_destroyed = true;
        }

        static void Compact()
        {
            s_gos.RemoveAll(g => g.m_destroyed);
            s_behaviours.RemoveAll(b => b.m_destroyed);
            s_coroutines.RemoveAll(c => c.m_done);
            s_dirty = false;
        }

        // ================= levels =================
        internal static void RequestLevel(int index, AsyncOperation op)
        {
            s_pendingLevel = index;
            if (op != null) s_pendingOps.Add(op);
        }

        // The first scene gets no OnLevelWasLoaded, as in Unity.
        static void LoadLevelNow(int index, bool notify)
        {
            s_pendingLevel = -1;
            var ops = s_pendingOps;
            s_pendingOps = new List<AsyncOperation>();
            RunDestroys();
            DestroyScene(false);

            string name = s_build.Levels[index];
            Application.m_loadedLevelName = name;
            Time.m_levelLoadTime = Time.m_time;

            s_building = true;
            try { s_build.BuildLevel(name); }
            catch (Exception e) { LogException(e); }
            finally { s_building = false; }

            var deferred = s_deferred;
            s_deferred = new List<Component>();
            foreach (var c in deferred) c.m_pendingAwake = false;
            foreach (var c in deferred) AwakeComponent(c);
            foreach (var c in deferred) if (c is MonoBehaviour mb) SendEnable(mb);

            if (notify)
                foreach (var mb in s_behaviours.ToArray())
                    if (!mb.m_destroyed && mb.m_awoken && mb.m_gameObject.m_active) CallMessage(mb, "OnLevelWasLoaded", index);

            foreach (var op in ops) op.m_done = true;
            Application.m_isLoadingLevel = s_pendingLevel >= 0;
        }

        internal static void Quit() => s_quit = true;

        // The player's exit: every scene object is destroyed (OnDestroy runs), as when a Unity player quits.
        public static void Shutdown()
        {
            s_quit = true;
            DestroyScene(true);
        }

        // Destroys the scene's root objects, those kept by DontDestroyOnLoad too when all is true.
        static void DestroyScene(bool all)
        {
            foreach (var go in s_gos.ToArray())
                if (!go.m_destroyed && !go.m_isAsset && go.transform.m_parent == null && (all || !go.m_dontDestroy)) DestroyGameObject(go);
            Compact();
        }

        static void FindHooks()
        {
            var asm = typeof(EngineHost).Assembly;
            s_resets.Clear();
            foreach (var tn in new[] { "UnityEngine.HolderState", "UnityEngine.Physics" })
            {
                var r = asm.GetType(tn)?.GetMethod("Reset", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, Type.EmptyTypes, null);
                if (r != null) s_resets.Add((Action)Delegate.CreateDelegate(typeof(Action), r));
            }
            var step = asm.GetType("UnityEngine.Physics")?.GetMethod("Step", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new[] { typeof(float) }, null);
            s_physicsStep = step == null ? null : (Action<float>)Delegate.CreateDelegate(typeof(Action<float>), step);
            var end = asm.GetType("UnityEngine.GUI")?.GetMethod("EndFrame", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, Type.EmptyTypes, null);
            s_guiEndFrame = end == null ? null : (Action)Delegate.CreateDelegate(typeof(Action), end);
        }
    }
}
