/*
 * Moves this object in a circle around a planet at the xy distance and z it had at Awake, starting
 * from a random phase per instance, and stores each frame's movement in deltaPos.
 */
using UnityEngine;

public class OrbitPlanet : MonoBehaviour
{
	public LevelSelectPlanet planet;
	public float orbitSpeed;
	public Vector3 deltaPos;
	public Vector3 lastPosition;

	float originalDistance;
	float originalZ;

	Transform xform;

	float randomOffset;

	void Awake()
	{
		xform = transform;
		// Vector2.Distance drops z, so a depth offset from the planet doesn't widen the orbit.
		originalDistance = Vector2.Distance(planet.transform.position, xform.position);
		originalZ = xform.position.z;
		randomOffset = Random.value * 100f;
	}

	void Update()
	{
		Vector3 v = planet.transform.position;
		v.x += Mathf.Cos(Time.time * orbitSpeed + randomOffset) * originalDistance;
		v.y += Mathf.Sin(Time.time * orbitSpeed + randomOffset) * originalDistance;
		v.z = originalZ;
		xform.position = v;

		deltaPos = v - lastPosition;
		lastPosition = v;
	}
}
