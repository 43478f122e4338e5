// Stand-in for the Unity engine: Behaviour, MonoBehaviour (messages by name, lifecycle state, coroutines), ScriptableObject.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Behaviour : Component
    {
        internal bool _enabled = true, awoken, onEnabled, started, deferred;

        public bool enabled { get => _enabled; set { if (_enabled == value) return; _enabled = value; Refresh(); } }
        public bool isActiveAndEnabled => _enabled && go.activeInHierarchy;

        internal void Refresh()
        {
            if (destroyed || deferred || go.scene == EngineHost.PrefabScene) return;
            var mb = this as MonoBehaviour;
            if (!go.activeInHierarchy)
            {
                if (onEnabled) { onEnabled = false; mb?.Call(mb.M.OnDisable); }
                mb?.StopAllCoroutines();
                return;
            }
            if (!awoken)
            {
                awoken = true;
                mb?.Call(mb.M.Awake);
                if (destroyed || !go.activeInHierarchy) return;
            }
            if (_enabled != onEnabled)
            {
                onEnabled = _enabled;
                mb?.Call(_enabled ? mb.M.OnEnable : mb.M.OnDisable);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        Msgs _m;
        internal Msgs M => _m ??= Msgs.Of(GetType());
        internal object Call(MethodInfo m, params object[] args) => EngineHost.Call(this, m, args);

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new ArgumentNullException(nameof(routine));
            if (destroyed || !go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            EngineHost.coroutines.Add(c);
            c.Step();
            return c;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var c in EngineHost.coroutines) if (ReferenceEquals(c.owner, this) && c.root == routine) c.Kill();
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && ReferenceEquals(routine.owner, this)) routine.Kill();
        }

        public void StopAllCoroutines()
        {
            foreach (var c in EngineHost.coroutines) if (ReferenceEquals(c.owner, this)) c.Kill();
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        /// <summary>
        /// Only the constructor runs here; Unity's CreateInstance also calls Awake and OnEnable on
        /// the new instance.
        /// </summary>
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);

        internal override Object CloneAsset()
        {
            var c = CreateInstance(GetType());
            Cloner.CopyFields(this, c, new Dictionary<Object, Object>(), 0);
            return c;
        }
    }

    sealed class Msgs
    {
        internal MethodInfo Awake, OnEnable, Start, Update, FixedUpdate, LateUpdate, OnDisable, OnDestroy;
        static readonly Dictionary<Type, Msgs> cache = new Dictionary<Type, Msgs>();
        static readonly Dictionary<(Type, string, int), MethodInfo> found = new Dictionary<(Type, string, int), MethodInfo>();

        internal static Msgs Of(Type t)
        {
            if (!cache.TryGetValue(t, out var m))
                cache[t] = m = new Msgs
                {
                    Awake = Find(t, "Awake", 0), OnEnable = Find(t, "OnEnable", 0), Start = Find(t, "Start", 0),
                    Update = Find(t, "Update", 0), FixedUpdate = Find(t, "FixedUpdate", 0), LateUpdate = Find(t, "LateUpdate", 0),
                    OnDisable = Find(t, "OnDisable", 0), OnDestroy = Find(t, "OnDestroy", 0),
                };
            return m;
        }

        internal static MethodInfo Find(Type type, string name, int argc)
        {
            if (found.TryGetValue((type, name, argc), out var r)) return r;
            for (var t = type; r == null && t != null && !Cloner.IsEngineBase(t); t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == argc) { r = m; break; }
            return found[(type, name, argc)] = r;
        }
    }
}
