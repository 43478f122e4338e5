/*
 * Fills the area of its RectTransform with physics water particles on a grid, skipping any point
 * that hits a collider, and tracks which critters are in the water on each physics step. Enabled
 * instances register in ObjectRegistry.fluids, so the static IsFluidNearby can scan the cached
 * particle positions of every instance. TestWaterSim refreshes those positions, updates
 * dudesInside and deepTable and starts splashes on entry and exit. FixedUpdate then pushes only
 * the deep critters with waterForce.
 */
using UnityEngine;
using System.Collections.Generic;

public class WaterTest : MonoBehaviour
{
	public GameObject prefab;
	public Color color;
	public GameObject splashPrefab;

	private List<Rigidbody2D> particles = new List<Rigidbody2D> ();

	public float offset = 0.5f;
	public RandomSettings colorOffset = new RandomSettings (-0.1f, 1f);

	/// <summary>
	/// The transform must be a RectTransform. Points step by offset in local units, excluding the
	/// maximum edge. For example, a 2 × 1 rect starting at (-1, -0.5) with offset 0.5 tests x = -1,
	/// -0.5, 0, 0.5 and y = -0.5, 0, which is 8 points.
	/// </summary>
	void Start ()
	{
		Vector3 pos = new Vector3 ();

		var rt = transform as RectTransform;
		var rect = rt.rect;

		// Draws the filled area in red for 10 seconds.
		DebugUtil.DebugDrawRect (rt.TransformPoint (rect.center), rt.TransformVector (rect.size), Color.red, 10f);

		float x = rect.min.x;
		while (x < rect.max.x) {
			float y = rect.min.y;
			while (y < rect.max.y) {
				pos = rt.TransformPoint (new Vector3 (x, y, 0f));
				var iGotColliders = GameController.instance.colliderQuerySystem.QueryPoint (pos);

				// A true query result means the point lies inside a collider, so no particle is
				// placed there.
				if (!iGotColliders) {
					SpawnParticle (pos);
				}

				y += offset;
			}
			x += offset;
		}

		// Created only after spawning, with a capacity equal to the number of particles. It is
		// refilled on every physics step.
		positions = new FastValueList<Vector2> (particles.Count);
	}

	void OnEnable ()
	{
		ObjectRegistry.fluids.Add (this);
	}

	void OnDisable ()
	{
		ObjectRegistry.fluids.Remove (this);
	}

	/// <summary>
	/// True if any particle of any registered fluid lies within a squared distance of 0.5 (a
	/// distance of about 0.71) of pos. It uses the positions stored on the last physics step.
	/// </summary>
	public static bool IsFluidNearby (Vector2 pos)
	{
		foreach (var fluid in ObjectRegistry.fluids) {
			var collection = fluid.positions;
			var arr = collection.array;
			var max = collection.length;

			for (int i = 0; i < max; ++i) {
				var diff = arr [i] - pos;
				if (Vector2.SqrMagnitude (diff) < 0.5f) {
					return true;
				}
			}
		}

		return false;
	}

	private void SpawnParticle (Vector3 pos)
	{
		// Each particle gets a random rotation around z and is parented to this object.
		var go = Instantiate (prefab, pos, Quaternion.Euler (0f, 0f, Random.value * 360f), transform);
		go.SetActive (true);
		particles.Add (go.GetComponent<Rigidbody2D> ());
		var particle = go.GetComponent<TestWaterParticle> ();

		var randomizedColor = color;
		// One random amount is added to red, green and blue alike, so the brightness changes while
		// the channel ratios stay roughly the same.
		var randomAddition = colorOffset.GetValue ();
		randomizedColor.r += randomAddition;
		randomizedColor.g += randomAddition;
		randomizedColor.b += randomAddition;
		particle.color = randomizedColor;
		particle.spr.color = randomizedColor;
	}

	private FastValueList<Vector2> positions;
	public Vector2 waterForce = new Vector2 (0f, 1f);

	/// <summary>
	/// The simulation runs first so that deepTable is current. Only deep critters get waterForce,
	/// which by default is (0, 1) each step.
	/// </summary>
	void FixedUpdate ()
	{
		TestWaterSim ();
		for (int i = 0; i < dudesInside.Count; ++i) {
			if (deepTable [dudesInside [i]])
				dudesInside [i].body.AddForce (waterForce, ForceMode2D.Force);
		}
	}

	private List<WalkyDude> dudesInside = new List<WalkyDude> ();
	private Dictionary<WalkyDude, bool> deepTable = new Dictionary<WalkyDude, bool> ();
	private void TestWaterSim ()
	{
		// Thresholds are compared squared. A critter within 0.5 of a particle (0.25) is deep, and
		// one within 0.9 (about 0.81) is inside. For example, 0.4 away gives 0.16, which is deep,
		// while 0.7 away gives 0.49, which is inside only.
		float maxDist = 0.5f;
		maxDist = maxDist * maxDist;
		float maxDist2 = 0.90000004f;
		maxDist2 = maxDist2 * maxDist2;

		positions.Clear ();
		foreach (var rb in particles) {
			positions.Add (rb.position);
		}
		foreach (var dude in ObjectRegistry.allCritters) {
			Vector2 diff = dude.xform.position;
			var inside = false;
			var deep = false;
			// The first deep match ends the search. An inside-only match keeps looking in case a
			// closer particle makes the critter deep.
			foreach (var pos in positions) {
				float dist = Vector2.SqrMagnitude (diff - pos);
				if (dist < maxDist) {
					deep = true;
					inside = true;
					break;
				}
				if (dist < maxDist2) {
					inside = true;
				}
			}

			// Depth is updated on every step while the critter is inside, but the entry sound,
			// SetInWater and splash happen only on the step it first enters.
			if (inside) {
				deepTable [dude] = deep;
				if (!dudesInside.Contains (dude)) {
					dudesInside.Add (dude);
					dude.SetInWater (true, true);
					MakeSplash (dude);
				}
			}
			else if (!inside && dudesInside.Contains (dude)) {
				dudesInside.Remove (dude);
				dude.SetInWater (false, true);
				MakeSplash (dude, false);
				deepTable.Remove (dude);
			}
		}
	}

	/// <summary>
	/// Plays the big splash sound on entry and the small one on exit. A splash object is spawned
	/// only when the squared speed is above 5 (a speed of about 2.24). It is turned to the velocity
	/// angle plus 90° on entry or minus 90° on exit.
	/// </summary>
	public void MakeSplash (WalkyDude dude, bool entering = true)
	{
		if (entering) {
			dude.SFXTrigger (dude.soundConfig.critterSpashBig);
		} else {
			dude.SFXTrigger (dude.soundConfig.critterSpashSmall);
		}

		Vector3 critterPos = dude.body.transform.position;

		if (dude.body.velocity.sqrMagnitude > 5f) {
			GameObject splashCritter = GameObject.Instantiate (splashPrefab, critterPos, Quaternion.AngleAxis (dude.body.velocity.VectorToDeg () + 90f * (entering ? 1f : -1f), Vector3.forward));
		}
	}

}
