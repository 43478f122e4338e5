/*
 * Config holds only the ease, so callers add the properties themselves; FloatTween adds one named
 * float property and starts it over duration.
 */
using UnityEngine;
using System;

// Duration and ease of a tween, editable in the inspector.
[Serializable]
public struct SuperSimpleTweenSettings {
	public float duration;
	public GoEaseType easeType;

	public SuperSimpleTweenSettings (float duration, GoEaseType easeType) {
		this.duration = duration;
		this.easeType = easeType;
	}

	/// <summary>
	/// Returns a new config on each read, so properties added for one tween never carry over to the
	/// next.
	/// </summary>
	public GoTweenConfig Config {
		get { return new GoTweenConfig().setEaseType(easeType); }
	}

	public GoTween FloatTween (object target, string propertyName, float endValue) {
		return Go.to(target, duration, Config.floatProp(propertyName, endValue));
	}
}
