using UnityEngine;
using System;

// A sine wave swinging between min and max; speed is in radians per second (or per input unit).
[Serializable]
public struct SineWaveSettings {
	public float speed;
	public float offset;
	public float min;
	public float max;
	public bool unscaledTime;

	public SineWaveSettings (float speed, float offset, float min, float max, bool unscaledTime) {
		this.speed = speed;
		this.offset = offset;
		this.min = min;
		this.max = max;
		this.unscaledTime = unscaledTime;
	}

	public float GetValue () {
		return GetValue(unscaledTime ? Time.unscaledTime : Time.time);
	}

	public float GetValue (float input) {
		return Mathf.Lerp(min, max, 0.5f + 0.5f * Mathf.Sin(input * speed + offset));
	}
}
