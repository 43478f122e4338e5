// Stand-in for the Unity engine: 3D physics (Rigidbody, BoxCollider, SpringJoint, Physics.Raycast, collision messages).
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Only Force and Impulse exist here; Unity also has Acceleration and VelocityChange.
	/// </summary>
	public enum ForceMode { Force = 0, Impulse = 1 }

	public struct RaycastHit
	{
		public Vector3 point, normal;
		public float distance;
		public Collider collider;
	}

	public struct ContactPoint
	{
		public Vector3 point, normal;
	}

	/// <summary>
	/// Collision has no gameObject, contactCount or GetContact here, which Unity's class provides.
	/// </summary>
	public class Collision
	{
		public Collider collider;
		public Rigidbody rigidbody;
		public Vector3 relativeVelocity, impulse;
		public ContactPoint[] contacts;
		public Transform transform => collider.transform;
	}

	/// <summary>
	/// Collider has no isTrigger here, so every box collides solidly and no OnTrigger messages are
	/// ever sent, unlike Unity.
	/// </summary>
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public Rigidbody attachedRigidbody => InParents<Rigidbody>();
		public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = new Vector3(1f, 1f, 1f);
		internal Vector3 c, h;
		internal Vector3[] ax = new Vector3[3];

		internal void Sync()
		{
			var t = transform;
			var s = t.lossyScale;
			c = t.TransformPoint(center);
			ax = new[] { t.right, t.up, t.forward };
			h = new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), Mathf.Abs(size.z * s.z)) * 0.5f;
		}

		internal float Radius(Vector3 l) => Mathf.Abs(Vector3.Dot(ax[0], l)) * h.x + Mathf.Abs(Vector3.Dot(ax[1], l)) * h.y + Mathf.Abs(Vector3.Dot(ax[2], l)) * h.z;

		internal Vector3[] Corners()
		{
			var r = new Vector3[8];
			for (int i = 0; i < 8; i++)
				r[i] = c + ax[0] * (h.x * ((i & 1) * 2 - 1)) + ax[1] * (h.y * ((i & 2) - 1)) + ax[2] * (h.z * ((i & 4) / 2 - 1));
			return r;
		}

		internal bool Contains(Vector3 p, float pad)
		{
			var d = p - c;
			return Mathf.Abs(Vector3.Dot(d, ax[0])) <= h.x + pad && Mathf.Abs(Vector3.Dot(d, ax[1])) <= h.y + pad && Mathf.Abs(Vector3.Dot(d, ax[2])) <= h.z + pad;
		}

		public override Bounds bounds
		{
			get { Sync(); return new Bounds(c, new Vector3(Radius(new Vector3(1f, 0f, 0f)), Radius(Vector3.up), Radius(Vector3.forward)) * 2f); }
		}
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity, angularVelocity;
		public bool useGravity = true, isKinematic;
		public float mass = 1f, drag, angularDrag = 0.05f;
		Vector3 force, torque;
		Vector3? move;
		Quaternion? turn;
		internal Vector3 moved;

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			if (mode == ForceMode.Impulse) velocity += force / mass; else this.force += force;
		}

		public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
		{
			if (mode == ForceMode.Impulse) angularVelocity += InvInertia(torque); else this.torque += torque;
		}

		public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => AddTorque(transform.rotation * torque, mode);

		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
		{
			AddForce(force, mode);
			AddTorque(Vector3.Cross(position - transform.position, force), mode);
		}

		public void MovePosition(Vector3 position) => move = position;
		public void MoveRotation(Quaternion rot) => turn = rot;

		internal Vector3 InvInertia(Vector3 t)
		{
			var box = GetComponent<BoxCollider>();
			var s = transform.lossyScale;
			var e = box != null ? new Vector3(box.size.x * s.x, box.size.y * s.y, box.size.z * s.z) : s;
			var q = transform.rotation;
			var l = Quaternion.Inverse(q) * t;
			float k = 12f / mass;
			l = new Vector3(l.x * k / Mathf.Max(e.y * e.y + e.z * e.z, 1e-4f), l.y * k / Mathf.Max(e.x * e.x + e.z * e.z, 1e-4f), l.z * k / Mathf.Max(e.x * e.x + e.y * e.y, 1e-4f));
			return q * l;
		}

		internal void Step(float dt)
		{
			var start = transform.position;
			if (move is Vector3 m) { transform.position = m; move = null; }
			if (turn is Quaternion r) { transform.rotation = r; turn = null; }
			if (!isKinematic) {
				velocity += ((useGravity ? Physics.gravity : Vector3.zero) + force / mass) * dt;
				velocity *= 1f / (1f + dt * drag);
				angularVelocity += InvInertia(torque) * dt;
				angularVelocity *= 1f / (1f + dt * angularDrag);
				transform.position += velocity * dt;
				float w = angularVelocity.magnitude;
				if (w > 0) transform.rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, angularVelocity / w) * transform.rotation;
			}
			moved = (transform.position - start) / dt;
			force = torque = Vector3.zero;
		}

		internal Vector3 Velocity => isKinematic ? moved : velocity;
	}

	public class Joint : Component
	{
		public Rigidbody connectedBody;
		/// <summary>
		/// There is no automatic setup of connectedAnchor here: it stays as set, zero by default.
		/// Unity's joints default autoConfigureConnectedAnchor to true and compute the anchor from
		/// the current pose.
		/// </summary>
		public Vector3 anchor, connectedAnchor;
	}

	public class SpringJoint : Joint
	{
		public float spring = 10f, damper = 0.2f, maxDistance;

		internal void Apply(float dt)
		{
			var rb = GetComponent<Rigidbody>();
			if (rb == null || rb.isKinematic) return;
			var p = transform.TransformPoint(anchor);
			var q = connectedBody != null ? connectedBody.transform.TransformPoint(connectedAnchor) : connectedAnchor;
			var d = q - p;
			float len = d.magnitude, lim = Mathf.Max(maxDistance, 0f);
			if (len <= lim || len < 1e-6f) return;
			var dir = d / len;
			var pv = rb.velocity + Vector3.Cross(rb.angularVelocity, p - transform.position);
			var qv = connectedBody != null ? connectedBody.Velocity : Vector3.zero;
			float f = spring * (len - lim) + damper * Vector3.Dot(qv - pv, dir);
			rb.AddForceAtPosition(dir * (f * dt), p, ForceMode.Impulse);
		}
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = -5;
		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
		static Dictionary<(BoxCollider, BoxCollider), Collision[]> touching = new Dictionary<(BoxCollider, BoxCollider), Collision[]>();

		/// <summary>
		/// Only enabled BoxCollider components take part in raycasts and contacts here, so
		/// colliders of any other kind are never found, unlike Unity.
		/// </summary>
		static List<BoxCollider> Boxes()
		{
			var l = EngineHost.FindAll<BoxCollider>(false);
			l.RemoveAll(b => !b.enabled);
			foreach (var b in l) b.Sync();
			return l;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = default;
			float best = maxDistance;
			var dir = ray.direction.normalized;
			foreach (var b in Boxes()) {
				if ((layerMask & 1 << b.gameObject.layer) == 0) continue;
				float t0 = 0f, t1 = best;
				int axis = -1;
				float sign = 0;
				var o = ray.origin - b.c;
				for (int i = 0; i < 3 && t0 <= t1; i++) {
					float e = i == 0 ? b.h.x : i == 1 ? b.h.y : b.h.z, po = Vector3.Dot(o, b.ax[i]), pd = Vector3.Dot(dir, b.ax[i]);
					if (Mathf.Abs(pd) < 1e-9f) { if (Mathf.Abs(po) > e) t0 = float.MaxValue; continue; }
					float a = (-e - po) / pd, c = (e - po) / pd;
					if (a > c) { var x = a; a = c; c = x; }
					if (a > t0) { t0 = a; axis = i; sign = -Mathf.Sign(pd); }
					t1 = Mathf.Min(t1, c);
				}
				if (axis < 0 || t0 > t1 || t0 > best) continue;
				best = t0;
				hitInfo = new RaycastHit { point = ray.origin + dir * t0, normal = b.ax[axis] * sign, distance = t0, collider = b };
			}
			return hitInfo.collider != null;
		}

		/// <summary>
		/// This returns true here; Unity's Physics.Simulate returns nothing.
		/// </summary>
		public static bool Simulate(float step)
		{
			var bodies = EngineHost.FindAll<Rigidbody>(false);
			foreach (var j in EngineHost.FindAll<SpringJoint>(false)) j.Apply(step);
			foreach (var b in bodies) b.Step(step);
			var boxes = Boxes();
			var now = new Dictionary<(BoxCollider, BoxCollider), Collision[]>();
			for (int it = 0; it < 4; it++) {
				foreach (var b in boxes) b.Sync();
				for (int i = 0; i < boxes.Count; i++) {
					var a = boxes[i];
					var ra = a.attachedRigidbody;
					if (ra == null || ra.isKinematic) continue;
					for (int k = 0; k < boxes.Count; k++) {
						var b = boxes[k];
						var rb = b.attachedRigidbody;
						bool dyn = rb != null && !rb.isKinematic;
						if (rb == ra || (dyn && k < i) || !Overlap(a, b, out var n, out float depth)) continue;
						var key = (a, b);
						var rel = (rb != null ? rb.Velocity : Vector3.zero) - ra.velocity;
						var p = Point(a, b, n);
						Push(ra, dyn ? rb : null, n, depth);
						var j = Resolve(ra, dyn ? rb : null, rb != null ? rb.Velocity : Vector3.zero, n, p, a.h.magnitude / 3f);
						if (!now.TryGetValue(key, out var pair))
							now[key] = pair = new[] { Make(b, rb, rel, p, n), Make(a, ra, -rel, p, -n) };
						pair[0].impulse += j;
						pair[1].impulse -= j;
						a.Sync();
						if (dyn) b.Sync();
					}
				}
			}
			foreach (var kv in now) {
				bool stay = touching.ContainsKey(kv.Key) || touching.ContainsKey((kv.Key.Item2, kv.Key.Item1));
				Send(kv.Key.Item1, stay ? "OnCollisionStay" : "OnCollisionEnter", kv.Value[0]);
				Send(kv.Key.Item2, stay ? "OnCollisionStay" : "OnCollisionEnter", kv.Value[1]);
			}
			foreach (var kv in touching)
				if (!now.ContainsKey(kv.Key) && !now.ContainsKey((kv.Key.Item2, kv.Key.Item1))) {
					Send(kv.Key.Item1, "OnCollisionExit", kv.Value[0]);
					Send(kv.Key.Item2, "OnCollisionExit", kv.Value[1]);
				}
			touching = now;
			return true;
		}

		static Collision Make(Collider other, Rigidbody rb, Vector3 rel, Vector3 p, Vector3 n) =>
			new Collision { collider = other, rigidbody = rb, relativeVelocity = rel, contacts = new[] { new ContactPoint { point = p, normal = n } } };

		static void Send(Collider self, string msg, Collision c)
		{
			if (self == null || c.collider == null) return;
			self.gameObject.SendMessage(msg, c, SendMessageOptions.DontRequireReceiver);
		}

		static bool Overlap(BoxCollider a, BoxCollider b, out Vector3 n, out float depth)
		{
			n = Vector3.zero;
			depth = 0;
			float best = float.MaxValue;
			var d = a.c - b.c;
			for (int i = 0; i < 15; i++) {
				var l = i < 3 ? b.ax[i] : i < 6 ? a.ax[i - 3] : Vector3.Cross(a.ax[(i - 6) / 3], b.ax[(i - 6) % 3]);
				if (l.sqrMagnitude < 1e-6f) continue;
				l = l.normalized;
				float o = a.Radius(l) + b.Radius(l) - Mathf.Abs(Vector3.Dot(d, l)), score = o + (i < 3 ? 0f : i < 6 ? 0.002f : 0.003f + o * 0.05f);
				if (o < -0.01f) return false;
				if (score < best) { best = score; depth = o; n = Vector3.Dot(d, l) < 0 ? -l : l; }
			}
			return true;
		}

		static Vector3 Point(BoxCollider a, BoxCollider b, Vector3 n) => Weighted(a.Corners(), b, -n) ?? Weighted(b.Corners(), a, n) ?? (a.c + b.c) * 0.5f;

		static Vector3? Weighted(Vector3[] vs, BoxCollider box, Vector3 dir)
		{
			float top = float.MinValue, w = 0;
			foreach (var v in vs) if (box.Contains(v, 0.01f)) top = Mathf.Max(top, Vector3.Dot(v, dir));
			if (top == float.MinValue) return null;
			Vector3 sum = Vector3.zero;
			foreach (var v in vs) {
				float k = Vector3.Dot(v, dir) - top + 0.02f;
				if (k > 0 && box.Contains(v, 0.01f)) { sum += v * k; w += k; }
			}
			return sum / w;
		}

		static void Push(Rigidbody ra, Rigidbody rb, Vector3 n, float depth)
		{
			if (depth <= 0) return;
			float ia = 1f / ra.mass, ib = rb != null ? 1f / rb.mass : 0f;
			ra.transform.position += n * (depth * ia / (ia + ib));
			if (rb != null) rb.transform.position -= n * (depth * ib / (ia + ib));
		}

		static Vector3 Resolve(Rigidbody ra, Rigidbody rb, Vector3 vb, Vector3 n, Vector3 p, float patch)
		{
			float s = 1f / ra.mass + (rb != null ? 1f / rb.mass : 0f);
			var r = p - ra.transform.position;
			var rel = ra.velocity + Vector3.Cross(ra.angularVelocity, r) - vb;
			float vn = Vector3.Dot(rel, n);
			if (vn >= 0) return Vector3.zero;
			float jn = -vn / Mass(ra, r, n, s);
			var j = n * jn;
			var tan = rel - n * vn;
			float tl = tan.magnitude;
			if (tl > 1e-6f) j -= tan / tl * Mathf.Min(tl / Mass(ra, r, tan / tl, s), 0.6f * jn);
			ra.velocity += j / ra.mass;
			ra.angularVelocity += ra.InvInertia(Vector3.Cross(r, j));
			float wn = Vector3.Dot(ra.angularVelocity, n), kn = Vector3.Dot(n, ra.InvInertia(n));
			ra.angularVelocity -= ra.InvInertia(n * Mathf.Clamp(wn / kn, -0.6f * jn * patch, 0.6f * jn * patch));
			if (rb != null) rb.velocity -= j / rb.mass;
			return j;
		}

		static float Mass(Rigidbody ra, Vector3 r, Vector3 d, float s) => s + Vector3.Dot(d, Vector3.Cross(ra.InvInertia(Vector3.Cross(r, d)), r));
	}
}
