// Stand-in for the Unity engine: GameObject and Component (components, activation, tags, layers, messages).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool _active = true;
        internal int scene;
        Transform _transform;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, typeof(Transform)) { }

        internal GameObject(string name, Type transformType)
        {
            _name = name;
            scene = EngineHost.TargetScene;
            _transform = (Transform)Activator.CreateInstance(transformType, true);
            Attach(_transform);
            EngineHost.Register(this);
        }

        public Transform transform => _transform;
        public GameObject gameObject => this;
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted here; Unity throws when the tag is not defined in the tag
        /// manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (_transform._parent == null || _transform._parent.go.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_active == value) return;
            bool was = activeInHierarchy;
            _active = value;
            if (was != activeInHierarchy) EngineHost.RefreshTree(this);
        }

        internal void SetScene(int s)
        {
            scene = s;
            foreach (var c in _transform.children) c.go.SetScene(s);
        }

        internal void Attach(Component c)
        {
            c.go = this;
            components.Add(c);
            if (c is MonoBehaviour mb && scene != EngineHost.PrefabScene) EngineHost.behaviours.Add(mb);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (r.m_Type0 != null && GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            if (typeof(Transform).IsAssignableFrom(type))
            {
                var nt = (Transform)Activator.CreateInstance(type, true);
                nt.Adopt(_transform);
                nt.go = this;
                components[0] = nt;
                _transform.destroyed = true;
                return _transform = nt;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            EngineHost.Activate(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components) if (c is T t) return t;
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var l = new List<T>();
            foreach (var c in components) if (c is T t) l.Add(t);
            return l.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            var l = new List<T>();
            Collect(l, false);
            return l.Count > 0 ? l[0] : default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var l = new List<T>();
            Collect(l, includeInactive);
            return l.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            Collect(results, includeInactive);
        }

        void Collect<T>(List<T> l, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (var c in components) if (c is T t) l.Add(t);
            foreach (var ch in _transform.children) ch.go.Collect(l, includeInactive);
        }

        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!EngineHost.SendMessage(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        /// <summary>
        /// An undefined tag gives an empty array in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            EngineHost.FindAll<GameObject>(false).FindAll(g => g.tag == tag).ToArray();
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public string tag { get => go.tag; set => go.tag = value; }
        public bool CompareTag(string tag) => go.tag == tag;
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => go.GetComponentsInChildren(includeInactive, results);

        // The first T on this object or a parent, active or not (the body a collider belongs to).
        internal T InParents<T>() where T : Component
        {
            for (var t = transform; t != null; t = t._parent) { var c = t.GetComponent<T>(); if (c != null) return c; }
            return null;
        }
    }
}
