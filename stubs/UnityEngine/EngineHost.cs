// Stand-in for the Unity engine: the host that drives frames, scenes, prefabs and resources (stand-in only API).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        public static readonly List<Exception> Errors = new List<Exception>();

        internal const int PrefabScene = -1, DontDestroyScene = -2;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static int eofSerial;
        internal static Scene active = new Scene("", -1, 0);

        static readonly List<GameObject> prefabs = new List<GameObject>();
        static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
        static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
        static readonly List<(Object obj, double at)> destroys = new List<(Object, double)>();
        static readonly List<(int index, LoadSceneMode mode, AsyncOperation op)> loads = new List<(int, LoadSceneMode, AsyncOperation)>();
        static List<Behaviour> deferred = new List<Behaviour>();
        static int loading, handles;
        static int? target;

        internal static int TargetScene => target ?? active.handle;

        public static void Reset()
        {
            loading = 0;
            target = null;
            foreach (var g in objects.ToArray()) if (g.transform._parent == null) DestroyNow(g);
            foreach (var g in prefabs.ToArray()) if (g.transform._parent == null) DestroyNow(g);
            objects.Clear(); prefabs.Clear(); behaviours.Clear(); coroutines.Clear(); deferred.Clear();
            scenes.Clear(); resources.Clear(); destroys.Clear(); loads.Clear();
            active = new Scene("", -1, handles = 0);
            eofSerial = 0;
            Time.Reset();
            Input.Reset();
            Errors.Clear();
        }

        public static void RegisterScene(string name, Action build) => scenes.Add((name, build));
        public static void RegisterResource(string path, Object asset) => resources[path] = asset;
        internal static Object LoadResource(string path) => resources.TryGetValue(path, out var o) ? o : null;

        public static void Build(Action build)
        {
            loading++;
            try { build(); }
            finally { EndLoad(); }
        }

        public static GameObject CreatePrefab(string name, Action<GameObject> setup)
        {
            var prev = target;
            target = PrefabScene;
            try
            {
                var go = new GameObject(name);
                setup?.Invoke(go);
                return go;
            }
            finally { target = prev; }
        }

        public static void Run(float seconds, float deltaTime = 1f / 60f)
        {
            for (int n = (int)Math.Ceiling(seconds / deltaTime - 1e-4); n > 0; n--) Frame(deltaTime);
        }

        public static void Frame(float deltaTime = 1f / 60f)
        {
            Time.Advance(deltaTime);
            RunStarts();
            float dt = Time.deltaTime;
            while (Time.timeScale > 0 && Time.fixedAcc >= Time.fixedDeltaTime - 1e-6)
            {
                Time.fixedAcc -= Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                CallAll(m => m.FixedUpdate);
                try { Physics2D.Simulate(Time.fixedDeltaTime); } catch (Exception e) { Report(e); }
                try { Physics.Simulate(Time.fixedDeltaTime); } catch (Exception e) { Report(e); }
            }
            Time.deltaTime = dt;
            RunStarts();
            CallAll(m => m.Update);
            foreach (var c in coroutines.ToArray()) if (!c.done && c.Ready) c.Step();
            CallAll(m => m.LateUpdate);
            eofSerial++;
            // There is no rendering step, so end-of-frame coroutines resume right after
            // LateUpdate; in Unity they resume after the frame is rendered.
            foreach (var c in coroutines.ToArray()) if (!c.done && c.ReadyAtEndOfFrame) c.Step();
            var due = destroys.FindAll(d => d.at <= Time.t + 1e-6);
            destroys.RemoveAll(d => d.at <= Time.t + 1e-6);
            foreach (var d in due) DestroyNow(d.obj);
            ProcessLoads();
            objects.RemoveAll(g => g.destroyed);
            prefabs.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            coroutines.RemoveAll(c => c.done);
            Input.Roll();
        }

        internal static List<T> FindAll<T>(bool includeInactive)
        {
            var r = new List<T>();
            foreach (var g in objects)
            {
                if (g.destroyed || !includeInactive && !g.activeInHierarchy) continue;
                if (g is T gt) r.Add(gt);
                foreach (var c in g.components) if (c is T t && !c.destroyed) r.Add(t);
            }
            return r;
        }

        internal static void Register(GameObject go) => (go.scene == PrefabScene ? prefabs : objects).Add(go);

        internal static void Report(Exception e)
        {
            Console.WriteLine("Exception: " + e);
            Errors.Add(e);
        }

        internal static object Call(object target, MethodInfo m, object[] args)
        {
            if (m == null) return null;
            try { return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args.Length == 0 ? null : args, null); }
            catch (Exception e) { Report(e); return null; }
        }

        internal static bool SendMessage(GameObject go, string method, object arg)
        {
            bool any = false;
            foreach (var c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || c.destroyed) continue;
                var m = Msgs.Find(c.GetType(), method, arg == null ? 0 : 1);
                if (m == null) continue;
                any = true;
                Call(mb, m, arg == null ? Array.Empty<object>() : new[] { arg });
            }
            return any;
        }

        internal static void Broadcast(string method, params object[] args)
        {
            foreach (var b in behaviours.ToArray())
                if (!b.destroyed) Call(b, Msgs.Find(b.GetType(), method, args.Length), args);
        }

        // The app window gains or loses the focus.
        public static void Focus(bool hasFocus) => Broadcast("OnApplicationFocus", hasFocus);

        static void CallAll(Func<Msgs, MethodInfo> select)
        {
            foreach (var b in behaviours.ToArray())
                if (!b.destroyed && b.started && b.onEnabled) b.Call(select(b.M));
        }

        static void RunStarts()
        {
            foreach (var b in behaviours.ToArray())
            {
                if (b.destroyed || !b.onEnabled || b.started) continue;
                b.started = true;
                if (b.Call(b.M.Start) is System.Collections.IEnumerator e && !b.destroyed && b.go.activeInHierarchy) b.StartCoroutine(e);
            }
        }

        internal static void Activate(Component c)
        {
            if (!(c is Behaviour b) || c.go.scene == PrefabScene) return;
            if (loading > 0) { b.deferred = true; deferred.Add(b); }
            else b.Refresh();
        }

        internal static void ActivateTree(GameObject g)
        {
            foreach (var c in g.components.ToArray()) Activate(c);
            foreach (var ch in g.transform.children.ToArray()) ActivateTree(ch.go);
        }

        internal static void RefreshTree(GameObject g)
        {
            foreach (var c in g.components.ToArray()) if (c is Behaviour b) b.Refresh();
            foreach (var ch in g.transform.children.ToArray()) RefreshTree(ch.go);
        }

        static void EndLoad()
        {
            if (--loading > 0) return;
            var list = deferred;
            deferred = new List<Behaviour>();
            foreach (var b in list) b.deferred = false;
            foreach (var b in list) b.Refresh();
        }

        internal static void QueueDestroy(Object obj, float t)
        {
            if (!Object.IsNull(obj)) destroys.Add((obj, Time.t + t));
        }

        internal static void DestroyNow(Object o)
        {
            // A Transform is silently ignored here; Unity refuses to destroy a Transform and logs
            // an error.
            if (Object.IsNull(o) || o is Transform) return;
            if (o is Component c)
            {
                if (c is Behaviour b) Shutdown(b);
                if (c is MonoBehaviour m && m.awoken) m.Call(m.M.OnDestroy);
                c.destroyed = true;
                c.go.components.Remove(c);
                return;
            }
            if (!(o is GameObject g)) { o.destroyed = true; return; }
            var tree = new List<GameObject>();
            Subtree(g, tree);
            foreach (var x in tree) foreach (var comp in x.components.ToArray()) if (comp is Behaviour b) Shutdown(b);
            foreach (var x in tree) foreach (var comp in x.components.ToArray()) if (comp is MonoBehaviour m && m.awoken && !m.destroyed) m.Call(m.M.OnDestroy);
            foreach (var x in tree) { x.destroyed = true; foreach (var comp in x.components) comp.destroyed = true; }
            g.transform._parent?.children.Remove(g.transform);
        }

        static void Shutdown(Behaviour b)
        {
            if (b.onEnabled && b is MonoBehaviour m) { b.onEnabled = false; m.Call(m.M.OnDisable); }
            b.onEnabled = false;
            (b as MonoBehaviour)?.StopAllCoroutines();
        }

        static void Subtree(GameObject g, List<GameObject> list)
        {
            list.Add(g);
            foreach (var c in g.transform.children) Subtree(c.go, list);
        }

        internal static AsyncOperation QueueLoad(string name, int index, LoadSceneMode mode, bool async)
        {
            // Only exact registered names are matched; Unity's scene loading also accepts a scene
            // path.
            if (name != null) index = scenes.FindIndex(s => s.name == name);
            if (index < 0 || index >= scenes.Count)
            {
                Debug.LogError("Scene '" + (name ?? index.ToString()) + "' couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            var op = async ? new AsyncOperation() : null;
            loads.Add((index, mode, op));
            return op;
        }

        static void ProcessLoads()
        {
            for (int n = loads.Count; n > 0; n--)
            {
                var l = loads[0];
                if (l.op != null && !l.op.allowSceneActivation) break;
                loads.RemoveAt(0);
                LoadNow(l.index, l.mode);
                if (l.op != null) l.op.done = true;
            }
        }

        static void LoadNow(int index, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (var g in objects.ToArray())
                    if (!g.destroyed && g.scene >= 0 && g.transform._parent == null) DestroyNow(g);
            var s = new Scene(scenes[index].name, index, ++handles);
            if (mode == LoadSceneMode.Single) active = s;
            var prev = target;
            target = s.handle;
            loading++;
            try { scenes[index].build(); }
            catch (Exception e) { Report(e); }
            finally { target = prev; EndLoad(); }
            try { SceneManager.OnLoaded(s, mode); } catch (Exception e) { Report(e); }
        }
    }
}
