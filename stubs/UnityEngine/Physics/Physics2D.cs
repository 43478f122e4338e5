// Stand-in for the Unity engine: Physics2D (queries over enabled 2D shapes, body step, contacts and collision messages).
using System.Collections.Generic;

namespace UnityEngine
{
	public struct RaycastHit2D
	{
		public Collider2D collider;
		public Vector2 point, normal;
		public float distance, fraction;
		public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
	}

	public struct ContactPoint2D
	{
		public Vector2 point, normal;
	}

	/// <summary>
	/// Collision2D carries only the other collider and one contact here. Unity's Collision2D also
	/// has members such as otherCollider, rigidbody, relativeVelocity and gameObject.
	/// </summary>
	public class Collision2D
	{
		public Collider2D collider;
		public ContactPoint2D[] contacts;
	}

	public static class Physics2D
	{
		public const int DefaultRaycastLayers = -5, AllLayers = -1;
		public static Vector2 gravity = new Vector2(0f, -9.81f);
		const float Skin = 0.01f;
		static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();
		static readonly int[] ignored = new int[32];

		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
		{
			if (ignore) { ignored[layer1] |= 1 << layer2; ignored[layer2] |= 1 << layer1; }
			else { ignored[layer1] &= ~(1 << layer2); ignored[layer2] &= ~(1 << layer1); }
		}

		public static bool GetIgnoreLayerCollision(int layer1, int layer2) => (ignored[layer1] & 1 << layer2) != 0;

		static List<Collider2D> Live(int mask)
		{
			var l = EngineHost.FindAll<Collider2D>(false);
			l.RemoveAll(c => (mask & 1 << c.gameObject.layer) == 0 || !c.Live);
			foreach (var c in l) c.Sync();
			return l;
		}

		static int Fill<T>(List<T> l, T[] results)
		{
			int n = System.Math.Min(l.Count, results.Length);
			l.CopyTo(0, results, 0, n);
			return n;
		}

		static List<RaycastHit2D> Cast(Vector2 o, Vector2 dir, float len, int mask)
		{
			var hits = new List<RaycastHit2D>();
			var e = o + dir * (float.IsInfinity(len) ? 0 : len);
			foreach (var c in Live(mask))
				if ((float.IsInfinity(len) || c.Near(Collider2D.Min(o, e), Collider2D.Max(o, e), 0)) && c.Cast(o, dir, len, out float t, out Vector2 n))
					hits.Add(new RaycastHit2D { collider = c, point = o + dir * t, normal = n, distance = t, fraction = len > 0 && !float.IsInfinity(len) ? t / len : 0 });
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits;
		}

		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			var h = Cast(origin, direction.normalized, distance, layerMask);
			return h.Count > 0 ? h[0] : default;
		}

		public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
			Fill(Cast(origin, direction.normalized, distance, layerMask), results);

		public static int LinecastNonAlloc(Vector2 start, Vector2 end, RaycastHit2D[] results, int layerMask = DefaultRaycastLayers) =>
			Fill(Cast(start, (end - start).normalized, (end - start).magnitude, layerMask), results);

		public static int OverlapPointNonAlloc(Vector2 point, Collider2D[] results, int layerMask = DefaultRaycastLayers) =>
			Fill(Live(layerMask).FindAll(c => c.Contains(point)), results);

		public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = DefaultRaycastLayers) =>
			Fill(Live(layerMask).FindAll(c => c.OverlapCircle(point, radius)), results);

		public static bool Simulate(float step)
		{
			var bodies = EngineHost.FindAll<Rigidbody2D>(false).FindAll(b => b.simulated);
			foreach (var b in bodies) b.Step(step);
			var cols = Live(AllLayers);
			var now = new HashSet<(Collider2D, Collider2D)>();
			var begun = new List<(Collider2D a, Collider2D b, Vector2 n, Vector2 p)>();
			for (int it = 0; it < 4; it++) {
				foreach (var c in cols) if (c.body != null) c.Sync();
				for (int i = 0; i < cols.Count; i++) {
					var a = cols[i];
					if (a.body == null || a.isTrigger) continue;
					for (int j = 0; j < cols.Count; j++) {
						var b = cols[j];
						if (b.isTrigger || b.body == a.body || GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer) || (b.body != null && j < i) || !a.Near(b.min, b.max, Skin)) continue;
						if (!Contact(a, b, out var n, out float depth, out var p)) continue;
						if (now.Add((a, b)) && !touching.Contains((a, b)) && !touching.Contains((b, a)))
							begun.Add((a, b, n, p));
						Resolve(a, b, n, depth);
					}
				}
			}
			touching = now;
			// Only OnCollisionEnter2D is sent, once for each newly touching pair after all
			// iterations. Trigger colliders are skipped, and no OnCollisionStay2D,
			// OnCollisionExit2D or trigger messages are sent, whereas Unity sends all of these.
			foreach (var (a, b, n, p) in begun) { Send(a, b, n, p); Send(b, a, -n, p); }
			return true;
		}

		static Vector2 Vel(Collider2D c) => c.body != null ? c.body.velocity : Vector2.zero;

		static PhysicsMaterial2D Mat(Collider2D c) => c.sharedMaterial != null ? c.sharedMaterial : c.body != null ? c.body.sharedMaterial : null;
		static float Friction(Collider2D c) { var m = Mat(c); return m != null ? m.friction : 0.4f; }
		static float Bounce(Collider2D c) { var m = Mat(c); return m != null ? m.bounciness : 0f; }

		static void Send(Collider2D self, Collider2D other, Vector2 n, Vector2 p)
		{
			if (self == null || other == null) return;
			self.gameObject.SendMessage("OnCollisionEnter2D", new Collision2D {
				collider = other,
				contacts = new[] { new ContactPoint2D { point = p, normal = n } }
			}, SendMessageOptions.DontRequireReceiver);
		}

		static void Resolve(Collider2D a, Collider2D b, Vector2 n, float depth)
		{
			Rigidbody2D ra = a.body, rb = b.body;
			float ia = 1f / ra.mass, ib = rb != null ? 1f / rb.mass : 0f, s = ia + ib;
			if (depth > 0) {
				ra.position += n * (depth * ia / s);
				a.Sync();
				if (rb != null) { rb.position -= n * (depth * ib / s); b.Sync(); }
			}
			var rel = ra.velocity - Vel(b);
			float vn = Vector2.Dot(rel, n);
			if (vn >= 0) return;
			float e = -vn > 1f ? Mathf.Max(Bounce(a), Bounce(b)) : 0f, mu = System.MathF.Sqrt(Friction(a) * Friction(b));
			float jn = -(1f + e) * vn / s;
			var t = new Vector2(-n.y, n.x);
			float jt = Mathf.Clamp(-Vector2.Dot(rel, t) / s, -mu * jn, mu * jn);
			var j = n * jn + t * jt;
			ra.velocity += j * ia;
			ra.Freeze();
			if (rb != null) { rb.velocity -= j * ib; rb.Freeze(); }
		}

		static bool Contact(Collider2D a, Collider2D b, out Vector2 n, out float depth, out Vector2 p)
		{
			if (a.wp == null) return CircleContact(a.wc, a.wr, b, out n, out depth, out p);
			if (b.wp == null) { bool r = CircleContact(b.wc, b.wr, a, out n, out depth, out p); n = -n; return r; }
			n = p = default;
			depth = 0;
			bool hit = false;
			if (b.closed) foreach (var path in a.wp) foreach (var v in path) Deepest(b, v, false, ref hit, ref depth, ref n, ref p);
			if (a.closed) foreach (var path in b.wp) foreach (var v in path) Deepest(a, v, true, ref hit, ref depth, ref n, ref p);
			return hit;
		}

		static void Deepest(Collider2D shape, Vector2 v, bool outward, ref bool hit, ref float depth, ref Vector2 n, ref Vector2 p)
		{
			if (!shape.Contains(v)) return;
			var q = shape.Closest(v, out float d);
			if (hit && d <= depth) return;
			hit = true; depth = d; p = v;
			n = (outward ? v - q : q - v).normalized;
		}

		static bool CircleContact(Vector2 c, float r, Collider2D b, out Vector2 n, out float depth, out Vector2 p)
		{
			if (b.wp == null) {
				var dd = c - b.wc;
				float m = dd.magnitude;
				n = m > 1e-7f ? dd / m : new Vector2(0f, 1f);
				depth = r + b.wr - m;
				p = b.wc + n * b.wr;
				return depth > -Skin;
			}
			p = b.Closest(c, out float d);
			bool inside = b.Contains(c);
			n = default;
			depth = inside ? r + d : r - d;
			if (depth <= -Skin) return false;
			n = d > 1e-7f ? (inside ? p - c : c - p) / d : new Vector2(0f, 1f);
			return true;
		}
	}
}
