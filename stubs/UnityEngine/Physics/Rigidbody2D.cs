// Stand-in for the Unity engine: Rigidbody2D (dynamic 2D body integrated by Physics2D.Simulate).
namespace UnityEngine
{
	/// <summary>
	/// Step integrates gathered force, torque, gravity and drag, then clears them; a pending
	/// MovePosition replaces that step's motion.
	/// </summary>
	public enum ForceMode2D { Force = 0, Impulse = 1 }

	[System.Flags]
	public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezePosition = 3, FreezeRotation = 4, FreezeAll = 7 }

	public sealed class Rigidbody2D : Component
	{
		public Vector2 velocity;
		public float angularVelocity, drag, angularDrag = 0.05f, gravityScale = 1f, mass = 1f;
		public bool simulated = true;
		public RigidbodyConstraints2D constraints;
		public PhysicsMaterial2D sharedMaterial;
		Vector2 force;
		float torque;
		Vector2? move;

		public Vector2 position
		{
			get => transform.position;
			set => transform.position = new Vector3(value.x, value.y, transform.position.z);
		}

		/// <summary>
		/// Unity derives inertia from all attached collider shapes; here only the first
		/// Collider2D's bounds are used.
		/// </summary>
		float inertia
		{
			get {
				var c = GetComponentInChildren<Collider2D>();
				if (c == null) return mass;
				c.Sync();
				var s = c.max - c.min;
				return Mathf.Max(c is CircleCollider2D ? 0.5f * mass * c.wr * c.wr : mass * s.sqrMagnitude / 12f, 1e-4f);
			}
		}

		public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
		{
			if (mode == ForceMode2D.Impulse) velocity += force / mass; else this.force += force;
		}

		public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
		{
			if (mode == ForceMode2D.Impulse) angularVelocity += torque / inertia * Mathf.Rad2Deg; else this.torque += torque;
		}

		public void MovePosition(Vector2 position) => move = position;

		internal void Step(float dt)
		{
			if (move is Vector2 m) { position = m; move = null; }
			else {
				velocity += (Physics2D.gravity * gravityScale + force / mass) * dt;
				velocity *= 1f / (1f + dt * drag);
				Freeze();
				if (velocity.x != 0 || velocity.y != 0) position += velocity * dt;
			}
			if ((constraints & RigidbodyConstraints2D.FreezeRotation) != 0) angularVelocity = 0;
			else {
				angularVelocity += torque / inertia * Mathf.Rad2Deg * dt;
				angularVelocity *= 1f / (1f + dt * angularDrag);
			}
			if (angularVelocity != 0) transform.rotation = Quaternion.AngleAxis(angularVelocity * dt, Vector3.forward) * transform.rotation;
			force = Vector2.zero;
			torque = 0;
		}

		internal void Freeze()
		{
			if ((constraints & RigidbodyConstraints2D.FreezePositionX) != 0) velocity.x = 0;
			if ((constraints & RigidbodyConstraints2D.FreezePositionY) != 0) velocity.y = 0;
		}
	}
}
