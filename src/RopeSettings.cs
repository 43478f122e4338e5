/*
 * Shared tuning asset read by Rope: spring, damping, mass, gravity, drag, warmup and wind values,
 * plus random ranges that Rope scales by Random.value for each rope or segment, and sound and
 * effect references.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "RopeSettings", menuName = "SplitterCritters/RopeSettings", order = 2)]
public class RopeSettings : ScriptableObject
{
	public float springConstant = 10000;
	public float springLength = .1f;
	public float frictionConstant = .2f;
	public float segmentMass = .05f;
	public Vector2 gravity = new Vector2(0, -9.81f);
	public Vector2 cutGravity = new Vector2(0, -9.81f);
	public float airFriction = .02f;
	/// <summary>
	/// Number of fixed-time steps Rope runs at start when needsWarmup is set.
	/// </summary>
	public int warmupIterations = 50;
	public float maxForce = 10f;
	
	public float randomAirFriction = 0f;
	public float randomSpringConstant = 0f;
	public float randomFrictionConstant = 0f;
	public float randomSpringLength = 0f;
	public float randomSegmentMass = 0f;

	//0 = disabled, othwerwise max should be ~.01f.
	public float maxDist = 0f;

	public float windForceScaler = 1f;

	public float destroyFadeTime = 3;

	public GameObject reactionEffectPrefab;
	public TatSoundObject reactionAudio;
	public TatSoundObject tapAudio;
	public RandomSettings reactionJiggleForce = new RandomSettings(10, 20);
}
