using UnityEngine;
using System;

// A range to draw random values from.
[Serializable]
public struct RandomSettings {
	public float min;
	public float max;

	public RandomSettings (float min, float max) {
		this.min = min;
		this.max = max;
	}

	public float GetValue () {
		return UnityEngine.Random.Range(min, max);
	}
}
