/*
 * Sways a mesh like a spring when the object it sits on moves, when wind blows on it or when it is
 * tapped. FixedUpdate drives one 2D spring from the frame-to-frame motion of the base position, as
 * mapped by the split manager, plus any wind from ApplyWind. Update bends the cached vertices by
 * the spring offset and writes them to the shared mesh. The component registers in
 * ObjectRegistry.wobblers while enabled, and battery-saver mode turns it off in Awake.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;

public class Wobbler : MonoBehaviour {

	public SplittableMesh splittableMesh;
	public TatSoundObject tapSound;
	Vector3 lastPos;
	Vector3[] vertCache;
	Vector3[] originalVertices;
	Vector3 deltaVelo;
	Vector3 wobblerBasePos;
	public Transform xform;
	public Vector2 scaler = Vector2.one;
	Vector3 currDelta = Vector3.zero;

	public float deltaSmoothSpeed = 0.5f;
	public float angleScaler = .1f;
	public float yScaler = 1f;
	public float springLength = 0.1f;
	public float springConstant = 100f;
	public float frictionConstant = 0.2f;
	public float airFriction = 0.02f;
	public float springMass = 0.05f;
	public float deltaForceScaler = 10f;
	public float windForceScaler = 1f;
	public RandomSettings tapRandomForce = new RandomSettings(5, 10);

	private void Awake() {
		xform = transform;
		if (GameModel.instance.BatterySaver)
        {
            splittableMesh.isDynamic = false;
            enabled = false;
        }
        else
        {
            splittableMesh.isDynamic = true;
            enabled = true;
        }
	}

	void OnEnable() {
		ObjectRegistry.wobblers.Add(this);
	}

	void OnDisable() {
		ObjectRegistry.wobblers.Remove(this);
	}

	void Start () {
        vertCache = splittableMesh.GetCachedVertices().array;
        // The untouched vertices are the base every UpdateMesh bends from, so bending never
        // accumulates from frame to frame.
        originalVertices = new Vector3[vertCache.Length];
        System.Array.Copy(vertCache, originalVertices, vertCache.Length);

		wobblerBasePos = splittableMesh.xform.position;

        lastPos = CurrPos;

		spring = new SpringSegment(Vector2.zero, Vector2.zero, Vector2.zero);
    }

	public Vector3 CurrPos {
		get {
			return GameController.instance.splitManager.GetSplitPosition(wobblerBasePos);
		}
	}

	SpringSegment spring;
	Vector2 windForce;

	private void FixedUpdate() {
		var pos = CurrPos;
		var posDelta = pos - lastPos;

		//Update Springs

		spring.force = Vector2.zero;

		//Spring
		Vector2 dir = spring.position;
		var dist = dir.magnitude;
		spring.force += (Vector2)posDelta * deltaForceScaler;
		// Wind is added straight to velocity, not to force, so it is not divided by springMass.
		spring.velocity += windForce;

		if (dist > 0) {
			// Pulls toward a rest length of springLength from the origin; at position (0.3, 0),
			// the force is (1,0) * 0.2 * -100 = (-20, 0).
			spring.force += (dir / dist) * (dist - springLength) * -springConstant;
		}

		//Frictions
		spring.force += -spring.velocity * frictionConstant;
		spring.force += -spring.velocity * airFriction;

		//Verlet integration
		float dt = Time.fixedDeltaTime;
		// Velocity is updated first and position then uses the new velocity; with springMass 0.05,
		// each unit of force adds 20 units per second squared.
		spring.velocity += (spring.force / springMass) * dt;
		spring.position += spring.velocity * dt;

		currDelta = spring.position;
		lastPos = pos;
	}

	void UpdateMesh () {
		for (int i = 0; i < vertCache.Length; i++)
        {
            var op = originalVertices[i];
            var np = op;

			// Vertices at or below local y 0 stay put, and higher ones bend proportionally more.
			var yMod = Mathf.Max(0, op.y / yScaler);

			var angle = currDelta.x * yMod * angleScaler;
			angle = MathUtil.FixVelo(angle);

			np = Quaternion.Euler(0, 0, angle) * op;

			//Add vertical
			np.y -= currDelta.y * yMod * scaler.y;
			
			vertCache[i] = np;
        }
	}

	void Update() {
		if (Time.timeScale == 0) {
			// FixedUpdate does not run while time is stopped, so one spring step per frame keeps
			// the wobble going.
			FixedUpdate();
		}

		// Wind only lasts until the next Update, so ApplyWind must be called every frame to keep
		// blowing.
		windForce = Vector2.zero;

		UpdateMesh();
		Mesh mesh = splittableMesh.meshFilter.sharedMesh;
		mesh.vertices = vertCache;
	}

	public void ApplyWind(Vector2 windForce) 
	{
		// The horizontal component is flipped before the force is stored.
		windForce.x *= -1;
		this.windForce = windForce * windForceScaler;
	}

	public void GetTapped() {
		// Replaces the velocity rather than adding to it, using values from tapRandomForce, each
		// given a random sign.
		spring.velocity = new Vector2(
			tapRandomForce.GetValue() * MathUtil.RandomSign(),
			tapRandomForce.GetValue() * MathUtil.RandomSign()
		);

		if (tapSound != null) {
			splittableMesh.SFXTrigger(tapSound);
		}
	}

	//--------------------------------------------------------------------------

	public class SpringSegment {
		public Vector2 position;
		public Vector2 force;
		public Vector2 velocity;

		public SpringSegment(Vector2 pos, Vector2 velocity, Vector2 force) {
			this.position = pos;
			this.velocity = velocity;
			this.force = force;
		}

		public SpringSegment() {}
	}

} // end class Wobbler
