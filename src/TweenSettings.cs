using UnityEngine;
using System;

// A whole tween description passed as one value: duration, delay and ease.
[Serializable]
public struct TweenSettings {
	public float duration;
	public float delay;
	public GoEaseType easeType;

	public GoTweenConfig Config {
		get { return new GoTweenConfig().setEaseType(easeType).setDelay(delay); }
	}

	public float WaitTime {
		get { return delay + duration; }
	}
}
