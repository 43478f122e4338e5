/*
 * Wraps Mathf.SmoothDamp and keeps its velocity in a non-serialized field, so motion carries over
 * from frame to frame. Because it is a struct, calls must go through the stored field and not a
 * copy, or the velocity is lost. Reset zeroes the velocity.
 */
using UnityEngine;
using System;

// Smooth time of a damped follow, keeping its own velocity between calls.
[Serializable]
public struct SmoothDampSettings {
	public float smoothTime;

	[NonSerialized]
	float velocity;

	public SmoothDampSettings (float smoothTime) {
		this.smoothTime = smoothTime;
		velocity = 0f;
	}

	public float GetValue (float current, float target) {
		return Mathf.SmoothDamp(current, target, ref velocity, smoothTime, float.PositiveInfinity, Time.deltaTime);
	}

	public float GetUnscaledValue (float current, float target) {
		return Mathf.SmoothDamp(current, target, ref velocity, smoothTime, float.PositiveInfinity, Time.unscaledDeltaTime);
	}

	public void Reset () {
		velocity = 0f;
	}
}
