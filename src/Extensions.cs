/*
 * Holds shared extension helpers. Vector setters return changed copies, and transform setters
 * write the copy back. Every tween helper goes through To, which applies ease, delay, update type
 * and callback before starting a GoKit tween. Alpha tweens on tk2d sprites and text are tracked
 * per target in a weak table, so a new fade or an instant set first stops the previous fade. The
 * fade helpers apply this to every sprite and text under a GameObject. The Spine helpers play
 * animations on track 0 and tween skeleton colour and alpha.
 */
using UnityEngine;
using System;
using System.Runtime.CompilerServices;
using Spine.Unity;

namespace TatUtility {
	// The maker's helpers: vector/colour shortcuts, transform setters, GoKit tween shortcuts for
	// transforms, tk2d sprites/text and Spine skeletons, and skeleton animation helpers.
	public static class Extensions {
		/// <summary>
		/// A weak table: an entry never keeps its target alive and goes away once the target is
		/// collected.
		/// </summary>
		static readonly ConditionalWeakTable<object, GoTween> alphaTweens = new ConditionalWeakTable<object, GoTween>();

		/// <summary>
		/// Vector3 is a struct, so v is a copy; the caller gets the changed copy and the original
		/// is untouched.
		/// </summary>
		public static Vector3 SetX (this Vector3 v, float x) { v.x = x; return v; }
		public static Vector3 SetY (this Vector3 v, float y) { v.y = y; return v; }
		public static Vector3 SetZ (this Vector3 v, float z) { v.z = z; return v; }
		public static Vector2 SetX (this Vector2 v, float x) { v.x = x; return v; }
		public static Vector2 SetY (this Vector2 v, float y) { v.y = y; return v; }
		public static Vector3 AddX (this Vector3 v, float dx) { v.x += dx; return v; }
		public static Vector3 AddY (this Vector3 v, float dy) { v.y += dy; return v; }
		public static Vector3 AddZ (this Vector3 v, float dz) { v.z += dz; return v; }
		public static Vector2 AddY (this Vector2 v, float dy) { v.y += dy; return v; }

		/// <summary>
		/// Atan2 returns -π..π. Example: (0,1) gives π/2, and VectorToDeg gives 90. The Vector3
		/// overloads ignore z.
		/// </summary>
		public static float VectorToRad (this Vector2 v) { return Mathf.Atan2(v.y, v.x); }
		public static float VectorToRad (this Vector3 v) { return Mathf.Atan2(v.y, v.x); }
		public static float VectorToDeg (this Vector2 v) { return Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg; }
		public static float VectorToDeg (this Vector3 v) { return Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg; }
		public static Vector2 RadToVector (this float rad) { return new Vector2(Mathf.Cos(rad), Mathf.Sin(rad)); }

		public static Color SetAlpha (this Color c, float a) { c.a = a; return c; }

		/// <summary>
		/// Compares char by char with no culture rules; two nulls count as equal.
		/// </summary>
		public static bool EqualsFast (this string a, string b) { return string.Equals(a, b, StringComparison.Ordinal); }

		/// <summary>
		/// Transform.localPosition returns a copy, so the changed vector must be assigned back.
		/// </summary>
		public static void SetLocalX (this Transform t, float x) { t.localPosition = t.localPosition.SetX(x); }
		public static void SetLocalY (this Transform t, float y) { t.localPosition = t.localPosition.SetY(y); }
		public static void SetLocalZ (this Transform t, float z) { t.localPosition = t.localPosition.SetZ(z); }
		public static void SetWorldX (this Transform t, float x) { t.position = t.position.SetX(x); }
		public static void SetWorldY (this Transform t, float y) { t.position = t.position.SetY(y); }
		public static void SetWorldZ (this Transform t, float z) { t.position = t.position.SetZ(z); }
		public static void SetWorldXY (this Transform t, float x, float y) { t.position = new Vector3(x, y, t.position.z); }
		public static void SetWorldXY (this Transform t, Vector3 pos) { t.SetWorldXY(pos.x, pos.y); }

		static GoTween To (object target, float duration, GoTweenConfig config, GoEaseType ease, float delay = 0f, GoUpdateType updateType = GoUpdateType.Update, Action<AbstractGoTween> onComplete = null) {
			// Every tween helper ends here, so each tween gets its ease, delay, update type and
			// callback in one place.
			return Go.to(target, duration, config.setEaseType(ease).setDelay(delay).setUpdateType(updateType).onComplete(onComplete));
		}

		public static GoTween TweenPosition (this Transform t, Vector3 end, float duration, GoEaseType ease, Action<AbstractGoTween> onComplete = null, GoUpdateType updateType = GoUpdateType.Update) {
			return To(t, duration, new GoTweenConfig().position(end), ease, 0f, updateType, onComplete);
		}

		public static GoTween TweenPosition (this Transform t, Vector3 end, TweenSettings s) {
			// The TweenSettings overload uses the default update type and no completion callback.
			return To(t, s.duration, new GoTweenConfig().position(end), s.easeType, s.delay);
		}

		public static GoTween TweenXPosition (this Transform t, float x, float duration, GoEaseType ease, Action<AbstractGoTween> onComplete, GoUpdateType updateType) {
			// The other axes are read once at the call, so the tween holds them at those values
			// even if the object moves meanwhile.
			return t.TweenPosition(t.position.SetX(x), duration, ease, onComplete, updateType);
		}

		public static GoTween TweenYPosition (this Transform t, float y, float duration, GoEaseType ease, Action<AbstractGoTween> onComplete, GoUpdateType updateType) {
			return t.TweenPosition(t.position.SetY(y), duration, ease, onComplete, updateType);
		}

		public static GoTween TweenLocalPosition (this Transform t, Vector3 end, float duration, GoEaseType ease) {
			return To(t, duration, new GoTweenConfig().localPosition(end), ease);
		}

		public static GoTween TweenLocalXPosition (this Transform t, float x, float duration, GoEaseType ease, Action<AbstractGoTween> onComplete, GoUpdateType updateType) {
			return To(t, duration, new GoTweenConfig().localPosition(t.localPosition.SetX(x)), ease, 0f, updateType, onComplete);
		}

		public static GoTween TweenLocalYPosition (this Transform t, float y, float duration, GoEaseType ease, Action<AbstractGoTween> onComplete, GoUpdateType updateType) {
			return To(t, duration, new GoTweenConfig().localPosition(t.localPosition.SetY(y)), ease, 0f, updateType, onComplete);
		}

		public static GoTween TweenLocalZPosition (this Transform t, float z, float duration, GoEaseType ease) {
			return t.TweenLocalPosition(t.localPosition.SetZ(z), duration, ease);
		}

		public static GoTween TweenLocalRotation (this Transform t, Quaternion end, float duration, GoEaseType easeType = GoEaseType.Linear) {
			return To(t, duration, new GoTweenConfig().localRotation(end), easeType);
		}

		public static GoTween TweenLocalScale (this Transform t, float scale, float duration, GoEaseType ease, GoUpdateType updateType = GoUpdateType.Update) {
			// Applies one factor to all three axes.
			return t.TweenLocalScaleVec(new Vector3(scale, scale, scale), duration, ease, updateType);
		}

		public static GoTween TweenLocalScale (this Transform t, float scale, TweenSettings s) {
			return To(t, s.duration, new GoTweenConfig().scale(new Vector3(scale, scale, scale)), s.easeType, s.delay);
		}

		public static GoTween TweenLocalScaleVec (this Transform t, Vector3 scale, float duration, GoEaseType ease = GoEaseType.Linear, GoUpdateType updateType = GoUpdateType.Update) {
			return To(t, duration, new GoTweenConfig().scale(scale), ease, 0f, updateType);
		}

		// Alpha tweens replace the previous alpha tween of the same target, leaving its other tweens.
		static GoTween TweenAlphaOf (object target, float alpha, float duration, GoEaseType ease, float delay, GoUpdateType updateType) {
			// The old entry is removed first, because the table's Add throws when the key is
			// already present.
			StopAlphaTween(target);
			var tween = To(target, duration, new GoTweenConfig().floatProp("Alpha", alpha), ease, delay, updateType);
			alphaTweens.Add(target, tween);
			return tween;
		}

		static void StopAlphaTween (object target) {
			GoTween old;
			if (!alphaTweens.TryGetValue(target, out old)) return;
			old.destroy();
			alphaTweens.Remove(target);
		}

		public static GoTween TweenAlpha (this tk2dBaseSprite s, float alpha, float duration, GoEaseType ease, float delay = 0f, GoUpdateType updateType = GoUpdateType.Update) {
			return TweenAlphaOf(s, alpha, duration, ease, delay, updateType);
		}

		public static GoTween TweenAlpha (this tk2dTextMesh m, float alpha, float duration, GoEaseType ease, float delay = 0f, GoUpdateType updateType = GoUpdateType.Update) {
			return TweenAlphaOf(m, alpha, duration, ease, delay, updateType);
		}

		public static GoTween TweenAlpha2 (this tk2dTextMesh m, float alpha, float duration, GoEaseType ease) {
			// This tween is not tracked in alphaTweens, so TweenAlpha and FadeSprites never stop
			// it.
			return To(m, duration, new GoTweenConfig().colorProp("color2", m.color2.SetAlpha(alpha)), ease);
		}

		public static GoTween TweenColor (this tk2dBaseSprite s, Color c, float duration, GoEaseType ease) {
			return To(s, duration, new GoTweenConfig().colorProp("color", c), ease);
		}

		public static GoTween TweenScale (this tk2dBaseSprite s, Vector3 scale, float duration, GoEaseType ease) {
			return To(s, duration, new GoTweenConfig().vector3Prop("scale", scale), ease);
		}

		public static GoTween TweenScale (this tk2dTextMesh m, float scale, float duration, GoEaseType ease) {
			return To(m, duration, new GoTweenConfig().vector3Prop("scale", new Vector3(scale, scale, scale)), ease);
		}

		// Fades every tk2d sprite and text under obj, inactive ones included; duration 0 is instant.
		public static void FadeSprites (this GameObject obj, float alpha, float duration, GoEaseType ease) {
			foreach (var s in obj.GetComponentsInChildren<tk2dBaseSprite>(true)) {
				// A duration of zero or less sets alpha at once and stops any running fade, which
				// would otherwise overwrite it.
				if (duration > 0f) s.TweenAlpha(alpha, duration, ease);
				else {
					StopAlphaTween(s);
					s.Alpha = alpha;
				}
			}
			foreach (var m in obj.GetComponentsInChildren<tk2dTextMesh>(true)) {
				if (duration > 0f) m.TweenAlpha(alpha, duration, ease);
				else {
					StopAlphaTween(m);
					m.Alpha = alpha;
				}
			}
		}

		public static void FadeInSprites (this GameObject obj, float duration, GoEaseType ease) {
			obj.FadeSprites(1f, duration, ease);
		}

		public static void FadeOutSprites (this GameObject obj, float duration, GoEaseType ease, bool disableButtons = false, bool disableColliders = false, bool deactivate = false) {
			obj.FadeSprites(0f, duration, ease);
			// Buttons and colliders are turned off at once, not when the fade ends.
			if (disableButtons) {
				foreach (var item in obj.GetComponentsInChildren<tk2dUIItem>(true)) item.enabled = false;
			}
			if (disableColliders) {
				foreach (var c in obj.GetComponentsInChildren<Collider2D>(true)) c.enabled = false;
			}
			// A tween with no properties acts as a timer, so the object is deactivated after the
			// same duration as the fade.
			if (deactivate) Go.to(obj, duration, new GoTweenConfig().onComplete(t => obj.SetActive(false)));
		}

		public static Spine.TrackEntry PlayAnimation (this SkeletonAnimation s, string name, bool loop = true, float fps = 1f) {
			// Track 0 replaces whatever animation is playing on it. fps scales playback speed: 1
			// is normal and 2 is double.
			var entry = s.state.SetAnimation(0, name, loop);
			entry.TimeScale = fps;
			return entry;
		}

		public static bool HasAnimation (this SkeletonAnimation s, string name) {
			return s.skeleton.Data.FindAnimation(name) != null;
		}

		public static void SetColor (this SkeletonAnimation s, Color c) {
			s.Color = c;
		}

		public static GoTween TweenAlpha (this SkeletonAnimation s, float alpha, float duration) {
			// Unlike the tk2d alpha tweens, this one is not tracked, so repeated calls run side by
			// side.
			return Go.to(s, duration, new GoTweenConfig().floatProp("Alpha", alpha));
		}

		public static GoTween TweenColor (this SkeletonAnimation s, Color c, float duration) {
			return Go.to(s, duration, new GoTweenConfig().colorProp("Color", c));
		}
	}
}
