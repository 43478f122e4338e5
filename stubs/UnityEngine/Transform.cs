// Stand-in for the Unity engine: Transform and RectTransform (hierarchy, local/world pose through the full parent chain).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// World pose is rebuilt on each read by walking the parent chain, applying scale, then
    /// rotation, then local position at every level; setters invert that chain, and SetParent moves
    /// the transform between child lists.
    /// </summary>
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        internal Vector3 lp, ls = new Vector3(1, 1, 1);
        internal Quaternion lr = Quaternion.identity;
        internal Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get => lp; set => lp = value; }
        public Quaternion localRotation { get => lr; set => lr = value; }
        public Vector3 localScale { get => ls; set => ls = value; }
        public Vector3 localEulerAngles { get => lr.eulerAngles; set => lr = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => _parent == null ? lp : _parent.TransformPoint(lp);
            set => lp = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? lr : _parent.rotation * lr;
            set => lr = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => _parent == null ? ls : Vector3.Scale(_parent.lossyScale, ls);
        public Vector3 right => rotation * new Vector3(1, 0, 0);
        public Vector3 up => rotation * new Vector3(0, 1, 0);
        public Vector3 forward => rotation * new Vector3(0, 0, 1);

        public Transform parent { get => _parent; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t._parent != null) t = t._parent; return t; } }
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            if (ReferenceEquals(p, _parent)) return;
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            bool was = go.activeInHierarchy;
            _parent?.children.Remove(this);
            _parent = p;
            if (p != null) { p.children.Add(this); go.SetScene(p.go.scene); }
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                ls = Div(ws, p == null ? new Vector3(1, 1, 1) : p.lossyScale);
            }
            if (was != go.activeInHierarchy) EngineHost.RefreshTree(go);
        }

        internal void Adopt(Transform old)
        {
            lp = old.lp; lr = old.lr; ls = old.ls; _parent = old._parent;
            if (_parent != null) _parent.children[_parent.children.IndexOf(old)] = this;
            children.AddRange(old.children);
            foreach (var c in children) c._parent = this;
        }

        static Vector3 Div(Vector3 a, Vector3 s) =>
            new Vector3(s.x == 0 ? 0 : a.x / s.x, s.y == 0 ? 0 : a.y / s.y, s.z == 0 ? 0 : a.z / s.z);

        public Vector3 TransformPoint(Vector3 p)
        {
            for (var t = this; t != null; t = t._parent) p = t.lr * Vector3.Scale(t.ls, p) + t.lp;
            return p;
        }

        public Vector3 TransformVector(Vector3 v)
        {
            for (var t = this; t != null; t = t._parent) v = t.lr * Vector3.Scale(t.ls, v);
            return v;
        }

        public Vector3 TransformDirection(Vector3 d) => rotation * d;

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (_parent != null) p = _parent.InverseTransformPoint(p);
            return Div(Quaternion.Inverse(lr) * (p - lp), ls);
        }

        public Vector3 InverseTransformVector(Vector3 v)
        {
            if (_parent != null) v = _parent.InverseTransformVector(v);
            return Div(Quaternion.Inverse(lr) * v, ls);
        }

        public void Translate(Vector3 translation, Space relativeTo = Space.Self) =>
            position += relativeTo == Space.World ? translation : TransformDirection(translation);

        public void Translate(float x, float y, float z, Space relativeTo = Space.Self) => Translate(new Vector3(x, y, z), relativeTo);

        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self) lr = lr * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void LookAt(Transform target, Vector3 worldUp)
        {
            var d = target.position - position;
            if (d.sqrMagnitude > 0) rotation = Quaternion.LookRotation(d, worldUp);
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        /// <summary>
        /// The rect always assumes a centred pivot and takes its size from sizeDelta alone, while
        /// Unity's rect also depends on pivot and anchors.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
    }
}
