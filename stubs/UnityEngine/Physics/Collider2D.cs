// Stand-in for the Unity engine: 2D collider shapes (circle, polygon, edge) in world space through their transform.
using System.Collections.Generic;

namespace UnityEngine
{
	public class PhysicsMaterial2D : Object
	{
		public float friction = 0.4f;
		public float bounciness;
	}

	public abstract class Collider2D : Behaviour
	{
		public PhysicsMaterial2D sharedMaterial;
		[SerializeField] Vector2 _offset;
		public Vector2 offset { get => _offset; set { _offset = value; dirty = true; } }
		public bool isTrigger;

		internal Rigidbody2D body;
		internal Vector2 wc, min, max;
		internal float wr;
		internal Vector2[][] wp;
		internal bool closed, dirty = true;
		Vector3 kp, ks;
		Quaternion kr;

		public Rigidbody2D attachedRigidbody => InParents<Rigidbody2D>();

		public Bounds bounds { get { Sync(); var c = (Vector3)((min + max) * 0.5f); c.z = transform.position.z; return new Bounds(c, max - min); } }

		internal bool Live { get { if (!enabled) return false; body = attachedRigidbody; return body == null || body.simulated; } }

		internal abstract Vector2[][] LocalPaths();

		internal void Sync()
		{
			var t = transform;
			Vector3 p = t.position, s = t.lossyScale;
			Quaternion r = t.rotation;
			if (!dirty && p.Equals(kp) && r.Equals(kr) && s.Equals(ks)) return;
			dirty = false; kp = p; kr = r; ks = s;
			if (this is CircleCollider2D c) {
				wc = t.TransformPoint(offset);
				wr = c.radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
				min = wc - new Vector2(wr, wr); max = wc + new Vector2(wr, wr);
				return;
			}
			closed = this is PolygonCollider2D;
			var lp = LocalPaths();
			wp = new Vector2[lp.Length][];
			min = new Vector2(float.MaxValue, float.MaxValue); max = -min;
			for (int i = 0; i < lp.Length; i++) {
				wp[i] = new Vector2[lp[i].Length];
				for (int j = 0; j < lp[i].Length; j++) {
					Vector2 w = t.TransformPoint(lp[i][j] + offset);
					wp[i][j] = w;
					min = Min(min, w); max = Max(max, w);
				}
			}
		}

		internal static Vector2 Min(Vector2 a, Vector2 b) => new Vector2(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y));
		internal static Vector2 Max(Vector2 a, Vector2 b) => new Vector2(Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y));

		internal bool Near(Vector2 lo, Vector2 hi, float pad) =>
			lo.x <= max.x + pad && hi.x >= min.x - pad && lo.y <= max.y + pad && hi.y >= min.y - pad;

		IEnumerable<(Vector2, Vector2)> Segments()
		{
			foreach (var path in wp) {
				int n = path.Length;
				for (int i = closed ? 0 : 1; i < n; i++) yield return (path[(i + n - 1) % n], path[i]);
			}
		}

		internal bool Contains(Vector2 p)
		{
			if (wp == null) return (p - wc).sqrMagnitude <= wr * wr;
			if (!closed) return false;
			bool inside = false;
			foreach (var (a, b) in Segments())
				if ((a.y > p.y) != (b.y > p.y) && p.x < a.x + (p.y - a.y) * (b.x - a.x) / (b.y - a.y)) inside = !inside;
			return inside;
		}

		internal Vector2 Closest(Vector2 p, out float dist)
		{
			if (wp == null) {
				var d = p - wc;
				float m = d.magnitude;
				dist = Mathf.Abs(m - wr);
				return wc + (m > 1e-7f ? d / m : new Vector2(0f, 1f)) * wr;
			}
			Vector2 best = p;
			float bd = float.MaxValue;
			foreach (var (a, b) in Segments()) {
				var ab = b - a;
				float l = ab.sqrMagnitude, k = l > 0 ? Mathf.Clamp01(Vector2.Dot(p - a, ab) / l) : 0;
				var q = a + ab * k;
				float qd = (p - q).sqrMagnitude;
				if (qd < bd) { bd = qd; best = q; }
			}
			dist = System.MathF.Sqrt(bd);
			return best;
		}

		internal bool OverlapCircle(Vector2 c, float r)
		{
			if (Contains(c)) return true;
			if (wp == null) return (c - wc).magnitude <= r + wr;
			Closest(c, out float d);
			return d <= r;
		}

		internal bool Cast(Vector2 o, Vector2 dir, float len, out float t, out Vector2 n)
		{
			t = float.MaxValue; n = -dir;
			if (Contains(o)) { t = 0; return true; }
			if (wp == null) {
				var f = o - wc;
				float b = Vector2.Dot(f, dir), c = f.sqrMagnitude - wr * wr, disc = b * b - c;
				if (disc < 0) return false;
				float h = -b - System.MathF.Sqrt(disc);
				if (h < 0 || h > len) return false;
				t = h; n = (o + dir * h - wc).normalized;
				return true;
			}
			bool hit = false;
			foreach (var (a, b) in Segments()) {
				var e = b - a;
				float den = dir.x * e.y - dir.y * e.x;
				if (Mathf.Abs(den) < 1e-9f) continue;
				var w = a - o;
				float h = (w.x * e.y - w.y * e.x) / den, u = (w.x * dir.y - w.y * dir.x) / den;
				if (h < 0 || h > len || u < 0 || u > 1 || h >= t) continue;
				t = h; hit = true;
				n = new Vector2(-e.y, e.x).normalized;
				if (Vector2.Dot(n, dir) > 0) n = -n;
			}
			return hit;
		}
	}

	public sealed class CircleCollider2D : Collider2D
	{
		[SerializeField] float _radius = 0.5f;
		public float radius { get => _radius; set { _radius = value; dirty = true; } }
		internal override Vector2[][] LocalPaths() => null;
	}

	public sealed class PolygonCollider2D : Collider2D
	{
		[SerializeField] Vector2[][] paths = { new Vector2[0] };
		/// <summary>
		/// pathCount is read-only here, unlike Unity's PolygonCollider2D, where setting it adds or
		/// drops paths; in this stub only SetPath with a higher index grows the path list.
		/// </summary>
		public int pathCount => paths.Length;
		public Vector2[] points { get => GetPath(0); set { paths = new[] { (Vector2[])value.Clone() }; dirty = true; } }
		public Vector2[] GetPath(int index) => (Vector2[])paths[index].Clone();
		public void SetPath(int index, Vector2[] points)
		{
			var p = new Vector2[System.Math.Max(paths.Length, index + 1)][];
			for (int i = 0; i < p.Length; i++) p[i] = i < paths.Length ? paths[i] : new Vector2[0];
			p[index] = (Vector2[])points.Clone();
			paths = p; dirty = true;
		}
		internal override Vector2[][] LocalPaths() => paths;
	}

	public sealed class EdgeCollider2D : Collider2D
	{
		[SerializeField] Vector2[] _points = { new Vector2(-0.5f, 0), new Vector2(0.5f, 0) };
		public Vector2[] points { get => (Vector2[])_points.Clone(); set { _points = (Vector2[])value.Clone(); dirty = true; } }
		internal override Vector2[][] LocalPaths() => new[] { _points };
	}
}
