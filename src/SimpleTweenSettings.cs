using UnityEngine;
using System;

// Duration, start delay and ease of a tween.
[Serializable]
public struct SimpleTweenSettings {
	public float duration;
	public float delay;
	public GoEaseType easeType;

	public GoTweenConfig Config {
		get { return new GoTweenConfig().setEaseType(easeType).setDelay(delay); }
	}
}
