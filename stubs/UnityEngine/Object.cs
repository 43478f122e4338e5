// Stand-in for the Unity engine: Object (identity, destroyed-is-null, Instantiate with serialized-field copy, Destroy, Find).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        internal string _name = "";
        internal bool destroyed;

        public string name
        {
            get => this is Component c && c.go != null ? c.go._name : _name;
            set { if (this is Component c && c.go != null) c.go._name = value; else _name = value; }
        }

        internal static bool IsNull(Object o) => (object)o == null || o.destroyed;
        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b) { bool an = IsNull(a), bn = IsNull(b); return an || bn ? an && bn : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) => !(a == b);
        /// <summary>
        /// Equals only compares references in this stub, so a destroyed object's Equals(null) gives
        /// false. Unity's Equals treats a destroyed object as equal to null, as the == operator
        /// above does.
        /// </summary>
        public override bool Equals(object other) => base.Equals(other);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static void Destroy(Object obj, float t = 0f) => EngineHost.QueueDestroy(obj, t);
        public static void DestroyImmediate(Object obj) => EngineHost.DestroyNow(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.go;
            go?.transform.root.gameObject.SetScene(EngineHost.DontDestroyScene);
        }

        public static T FindObjectOfType<T>() where T : Object { var l = EngineHost.FindAll<T>(false); return l.Count > 0 ? l[0] : null; }
        public static T[] FindObjectsOfType<T>() where T : Object => EngineHost.FindAll<T>(false).ToArray();

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, position, rotation, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, position, rotation, parent);

        /// <summary>
        /// This base version is a shallow memberwise copy, so list and array fields stay shared
        /// with the original and non-serialized fields are copied too. Unity's Instantiate copies
        /// only serialized fields and gives the copy its own lists and arrays.
        /// </summary>
        internal virtual Object CloneAsset() => (Object)MemberwiseClone();

        static Object Clone(Object original, Vector3? pos, Quaternion? rot, Transform parent)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var src = original as GameObject ?? (original as Component)?.go;
            if (src == null)
            {
                var copy = original.CloneAsset();
                copy.destroyed = false;
                copy._name = original._name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var root = CloneTree(src, map);
            foreach (var kv in map)
                if (kv.Key is Component) Cloner.CopyFields(kv.Key, kv.Value, map, 0);
            root._name = src._name + "(Clone)";
            Transform t = root.transform, st = src.transform;
            if (parent != null) t.SetParent(parent, false);
            if (pos.HasValue) { t.position = pos.Value; t.rotation = rot.Value; }
            else if (parent == null && st.parent != null) { t.position = st.position; t.rotation = st.rotation; t.localScale = st.lossyScale; }
            EngineHost.ActivateTree(root);
            return original is GameObject ? root : map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src._name, src.transform.GetType()) { _active = src._active, layer = src.layer, tag = src.tag };
            Transform t = go.transform, st = src.transform;
            t.lp = st.lp; t.lr = st.lr; t.ls = st.ls;
            map[src] = go;
            map[st] = t;
            for (int i = 1; i < src.components.Count; i++)
            {
                var sc = src.components[i];
                var c = (Component)Activator.CreateInstance(sc.GetType(), true);
                if (sc is Behaviour sb) ((Behaviour)c)._enabled = sb._enabled;
                go.Attach(c);
                map[sc] = c;
            }
            foreach (var child in st.children)
            {
                var cc = CloneTree(child.go, map);
                cc.transform._parent = t;
                t.children.Add(cc.transform);
            }
            return go;
        }
    }

    static class Cloner
    {
        static readonly Assembly stubs = typeof(Object).Assembly;
        static readonly HashSet<Type> engineBases = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject), typeof(Transform) };
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static bool IsEngineBase(Type t) => engineBases.Contains(t);

        static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var r)) return r;
            var l = new List<FieldInfo>();
            for (var t = type; t != null && !engineBases.Contains(t); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsDefined(typeof(NonSerializedAttribute), false) && (t.Assembly == stubs || !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))))
                        l.Add(f);
            return fieldCache[type] = l.ToArray();
        }

        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in Fields(src.GetType()))
            {
                var v = f.GetValue(src);
                if (f.DeclaringType.Assembly == stubs) f.SetValue(dst, CopyStub(v, map));
                else if (TryCopy(v, f.FieldType, map, depth, out var r)) f.SetValue(dst, r);
            }
        }

        static object Remap(object v, Dictionary<Object, Object> map) => v is Object o && map.TryGetValue(o, out var m) ? m : v;
        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        static object CopyStub(object v, Dictionary<Object, Object> map)
        {
            if (v is Array a)
            {
                var c = (Array)a.Clone();
                if (typeof(Object).IsAssignableFrom(a.GetType().GetElementType()))
                    for (int i = 0; i < c.Length; i++) c.SetValue(Remap(c.GetValue(i), map), i);
                return c;
            }
            if (v != null && IsList(v.GetType()))
            {
                var n = (IList)Activator.CreateInstance(v.GetType());
                foreach (var e in (IList)v) n.Add(Remap(e, map));
                return n;
            }
            return Remap(v, map);
        }

        static bool TryCopy(object v, Type t, Dictionary<Object, Object> map, int depth, out object r)
        {
            r = v;
            if (typeof(Object).IsAssignableFrom(t)) { r = Remap(v, map); return true; }
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (t.IsArray || IsList(t))
            {
                var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                if (t.IsArray && t.GetArrayRank() != 1 || et.IsArray || IsList(et) || !TryCopy(null, et, map, depth, out _)) return false;
                if (v == null) return true;
                var src = (IList)v;
                var dst = t.IsArray ? Array.CreateInstance(et, src.Count) : (IList)Activator.CreateInstance(t);
                for (int i = 0; i < src.Count; i++)
                {
                    TryCopy(src[i], et, map, depth, out var e);
                    if (t.IsArray) dst[i] = e; else dst.Add(e);
                }
                r = dst;
                return true;
            }
            bool serializable = t.Assembly == stubs || t.IsDefined(typeof(SerializableAttribute), false)
                && !(t.Namespace ?? "").StartsWith("System") && !typeof(Delegate).IsAssignableFrom(t);
            if (!serializable) return false;
            if (t.IsValueType) return true;
            if (t.IsAbstract || depth >= 10) return false;
            // A null field of a serializable class type stays null in the clone here. Unity's
            // serializer fills such a field with a new default instance.
            if (v == null) return true;
            // The copy takes the runtime type of the value, so a subclass instance stays a
            // subclass. Unity serializes by the declared field type and would make an instance of
            // that type.
            var type = v.GetType();
            object n;
            try { n = Activator.CreateInstance(type, true); }
            catch (MissingMethodException) { n = RuntimeHelpers.GetUninitializedObject(type); }
            CopyFields(v, n, map, depth + 1);
            r = n;
            return true;
        }
    }
}
