/*
 * Run kills any earlier tween, builds one config from the enabled parts and starts it on target.
 * RunInstantly kills the tween and writes the end values at once. Parts whose flag is off are left
 * alone.
 */
using UnityEngine;
using System;

// An inspector-set tween of a transform's local position, rotation and/or scale that can be run,
// snapped to its end or killed again.
[Serializable]
public struct TweenData {
	public Transform target;
	public bool tweenPosition;
	public Vector3 localPosition;
	public bool tweenRotation;
	public Vector3 localEulerAngles;
	public bool tweenScale;
	public Vector3 localScale;
	public float duration;
	public float delay;
	public GoEaseType easeType;
	public bool unscaledTime;

	/// <summary>
	/// Held inside the struct, so Kill only reaches a tween that was started through this same copy
	/// of the value.
	/// </summary>
	GoTween tween;

	public void Run () {
		Kill();
		// Checked after Kill, so a missing target still stops the old tween.
		if (target == null) return;
		var config = new GoTweenConfig().setEaseType(easeType).setDelay(delay);
		if (tweenPosition) config.localPosition(localPosition);
		if (tweenRotation) config.localRotation(localEulerAngles);
		if (tweenScale) config.scale(localScale);
		if (unscaledTime) config.setUpdateType(GoUpdateType.TimeScaleIndependentUpdate);
		tween = Go.to(target, duration, config);
	}

	public void RunInstantly () {
		Kill();
		if (target == null) return;
		if (tweenPosition) target.localPosition = localPosition;
		if (tweenRotation) target.localEulerAngles = localEulerAngles;
		if (tweenScale) target.localScale = localScale;
	}

	public void Kill () {
		if (tween != null) tween.destroy();
		tween = null;
	}
}
