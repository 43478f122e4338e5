using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Marks a world-space particle system whose particles slide with the halves of a shifted split.
/// </summary>
public class SplittableParticleSystem : MonoBehaviour {
	public static List<SplittableParticleSystem> particleSystems = new List<SplittableParticleSystem>();

	public Transform xform;
	public ParticleSystem system;
	public float slideScaler = 1f;
	public float slideVelocityScaler = 0f;
	public bool slideEmitter;

	void Awake () {
		xform = transform;
		if(system == null) system = GetComponent<ParticleSystem>();
	}

	void OnEnable () {
		particleSystems.Add(this);
	}

	void OnDisable () {
		particleSystems.Remove(this);
	}
}
