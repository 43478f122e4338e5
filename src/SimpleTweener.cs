using UnityEngine;

// A number that runs from one value to another over time, polled through value.
public class SimpleTweener {
	public float value { get; set; }

	public static SimpleTweener Tween (float from, float to, float duration, GoEaseType easeType) {
		var t = new SimpleTweener { value = from };
		Go.to(t, duration, new GoTweenConfig().floatProp("value", to).setEaseType(easeType));
		return t;
	}
}
