// Stand-in for the GoKit tween library: Go, tweens, configs, tween properties and easing, ticked by a hidden driver MonoBehaviour.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

public enum GoEaseType { Linear, SineIn, SineOut, SineInOut, QuadIn, QuadOut, QuadInOut, CubicIn, CubicOut, CubicInOut, QuartIn, QuartOut, QuartInOut, QuintIn, QuintOut, QuintInOut, ExpoIn, ExpoOut, ExpoInOut, CircIn, CircOut, CircInOut, BackIn, BackOut, BackInOut, ElasticIn, ElasticOut, ElasticInOut, BounceIn, BounceOut, BounceInOut, BackEaseOut, SineEaseIn }
public enum GoUpdateType { Update, LateUpdate, FixedUpdate, TimeScaleIndependentUpdate, Normal, Unity, Unscaled }
public enum GoTweenState { Running, Paused, Complete, Destroyed }

public static class Go
{
	internal static readonly List<AbstractGoTween> tweens = new List<AbstractGoTween>();
	static GoKitDriver driver;
	internal static int lateTicks;

	public static GoTweenConfig GetConfig { get { return new GoTweenConfig(); } }

	public static GoTween to(object target, float duration, GoTweenConfig config)
	{
		if (driver == null) {
			tweens.Clear();
			var go = new GameObject("[GoKit]");
			driver = go.AddComponent<GoKitDriver>();
			UnityEngine.Object.DontDestroyOnLoad(go);
			SceneManager.sceneLoaded -= OnSceneLoaded;
			SceneManager.sceneLoaded += OnSceneLoaded;
		}
		var tween = new GoTween(target, duration, config, lateTicks);
		tweens.Add(tween);
		return tween;
	}

	public static GoTween tweenFloat(object target, string propertyName, float endValue, float duration, GoEaseType easeType, float delay)
	{
		return to(target, duration, new GoTweenConfig().floatProp(propertyName, endValue).setEaseType(easeType).setDelay(delay));
	}

	public static void killAllTweensWithTarget(object target)
	{
		foreach (var t in tweens.ToArray())
			if (ReferenceEquals(t.target, target)) t.destroy();
	}

	static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		if (mode != LoadSceneMode.Single) return;
		foreach (var t in tweens.ToArray())
			if (t.killOnSceneLoad && t.bornTick < lateTicks) t.destroy();
	}

	internal static void Tick(bool late, bool fixedStep)
	{
		foreach (var t in tweens.ToArray()) {
			var u = t.updateType;
			// Normal is ticked like Update, and Unity and Unscaled like
			// TimeScaleIndependentUpdate, with unscaled delta time. GoKit's own GoUpdateType has
			// only Update, LateUpdate, FixedUpdate and TimeScaleIndependentUpdate.
			bool unscaled = u == GoUpdateType.TimeScaleIndependentUpdate || u == GoUpdateType.Unscaled || u == GoUpdateType.Unity;
			bool mine = fixedStep ? u == GoUpdateType.FixedUpdate : late ? u == GoUpdateType.LateUpdate : (u == GoUpdateType.Update || u == GoUpdateType.Normal || unscaled);
			if (!mine) continue;
			try {
				t.Tick(fixedStep ? Time.fixedDeltaTime : unscaled ? Time.unscaledDeltaTime : Time.deltaTime);
			} catch (Exception e) {
				t.destroy();
				EngineHost.Report(e);
			}
		}
		if (late) lateTicks++;
	}

	internal static float Ease(GoEaseType e, float t)
	{
		if (e == GoEaseType.BackEaseOut) e = GoEaseType.BackOut;
		if (e == GoEaseType.SineEaseIn) e = GoEaseType.SineIn;
		if (e == GoEaseType.Linear) return t;
		int family = ((int)e - 1) / 3, kind = ((int)e - 1) % 3;
		Func<float, float> f = x => EaseIn(family, x);
		if (kind == 0) return f(t);
		if (kind == 1) return 1f - f(1f - t);
		return t < 0.5f ? f(2f * t) / 2f : 1f - f(2f - 2f * t) / 2f;
	}

	static float EaseIn(int family, float t)
	{
		const float c1 = 1.70158f;
		switch (family) {
			case 0: return 1f - MathF.Cos(t * MathF.PI / 2f);
			case 1: case 2: case 3: case 4: return MathF.Pow(t, family + 1);
			case 5: return t <= 0f ? 0f : MathF.Pow(2f, 10f * t - 10f);
			case 6: return 1f - MathF.Sqrt(MathF.Max(0f, 1f - t * t));
			case 7: return (c1 + 1f) * t * t * t - c1 * t * t;
			case 8: return t <= 0f || t >= 1f ? t : -MathF.Pow(2f, 10f * t - 10f) * MathF.Sin((10f * t - 10.75f) * 2f * MathF.PI / 3f);
			default: return 1f - BounceOut(1f - t);
		}
	}

	static float BounceOut(float t)
	{
		const float n = 7.5625f, d = 2.75f;
		if (t < 1f / d) return n * t * t;
		if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
		if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
		t -= 2.625f / d;
		return n * t * t + 0.984375f;
	}
}

internal class GoKitDriver : MonoBehaviour
{
	void Update() { Go.Tick(false, false); }
	void LateUpdate() { Go.Tick(true, false); }
	void FixedUpdate() { Go.Tick(false, true); }
}

public class GoTweenConfig
{
	internal readonly List<AbstractTweenProperty> properties = new List<AbstractTweenProperty>();
	internal float delay;
	internal GoEaseType easeType = GoEaseType.Linear;
	internal GoUpdateType updateType = GoUpdateType.Update;
	internal Action<AbstractGoTween> onCompleteHandler, onUpdateHandler;

	GoTweenConfig Add(string name, object end, bool isRelative, bool onTransform)
	{
		properties.Add(new AbstractTweenProperty(name, end, isRelative, onTransform));
		return this;
	}

	public GoTweenConfig floatProp(string propertyName, float endValue, bool isRelative = false, bool useLocalProp = false) { return Add(propertyName, endValue, isRelative, false); }
	public GoTweenConfig vector2Prop(string propertyName, Vector2 endValue, bool isRelative = false) { return Add(propertyName, endValue, isRelative, false); }
	public GoTweenConfig vector3Prop(string propertyName, Vector3 endValue, bool isRelative = false) { return Add(propertyName, endValue, isRelative, false); }
	public GoTweenConfig colorProp(string propertyName, Color endValue, bool isRelative = false) { return Add(propertyName, endValue, isRelative, false); }
	public GoTweenConfig position(Vector3 endValue, bool isRelative = false) { return Add("position", endValue, isRelative, true); }
	public GoTweenConfig position(Transform target) { properties.Add(new AbstractTweenProperty("position", null, false, true) { endTarget = target }); return this; }
	public GoTweenConfig localPosition(Vector3 endValue, bool isRelative = false) { return Add("localPosition", endValue, isRelative, true); }
	public GoTweenConfig rotation(Vector3 endValue, bool isRelative = false) { return Add("eulerAngles", endValue, isRelative, true); }
	public GoTweenConfig rotation(Quaternion endValue, bool isRelative = false) { return Add("rotation", endValue, isRelative, true); }
	public GoTweenConfig localRotation(Vector3 endValue, bool isRelative = false) { return Add("localEulerAngles", endValue, isRelative, true); }
	public GoTweenConfig localRotation(Quaternion endValue, bool isRelative = false) { return Add("localRotation", endValue, isRelative, true); }
	public GoTweenConfig localEulerAngles(Vector3 endValue, bool isRelative = false) { return Add("localEulerAngles", endValue, isRelative, true); }
	public GoTweenConfig scale(Vector3 endValue, bool isRelative = false) { return Add("localScale", endValue, isRelative, true); }
	public GoTweenConfig addTweenProperty(AbstractTweenProperty property) { properties.Add(property); return this; }
	public GoTweenConfig setDelay(float seconds) { delay = seconds; return this; }
	public GoTweenConfig setEaseType(GoEaseType type) { easeType = type; return this; }
	public GoTweenConfig setUpdateType(GoUpdateType type) { updateType = type; return this; }
	public GoTweenConfig onComplete(Action<AbstractGoTween> handler) { onCompleteHandler = handler; return this; }
	public GoTweenConfig onUpdate(Action<AbstractGoTween> handler) { onUpdateHandler = handler; return this; }
}

public class AbstractTweenProperty
{
	internal string name;
	internal object end;
	internal bool relative, onTransform;
	internal Transform endTarget;

	internal AbstractTweenProperty(string name, object end, bool relative, bool onTransform)
	{
		this.name = name; this.end = end; this.relative = relative; this.onTransform = onTransform;
	}

	internal Func<object, Action<float>> Snapshot()
	{
		object endValue = end;
		Transform endXform = endTarget;
		string member = name;
		bool rel = relative, xform = onTransform;
		return target => {
			object obj = xform ? AsTransform(target) : target;
			var m = Access(obj.GetType(), member);
			object start = m.Item1(obj);
			object stop = rel ? Add(start, endValue) : endValue;
			return t => m.Item2(obj, Lerp(start, endXform != null ? endXform.position : stop, t));
		};
	}

	static object AsTransform(object target)
	{
		if (target is Component c) return c.transform;
		if (target is GameObject g) return g.transform;
		return target;
	}

	static (Func<object, object>, Action<object, object>) Access(Type type, string name)
	{
		const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
		for (var t = type; t != null; t = t.BaseType) {
			var p = t.GetProperty(name, flags);
			if (p != null) return (o => p.GetValue(o), (o, v) => p.SetValue(o, v));
			var f = t.GetField(name, flags);
			if (f != null) return (o => f.GetValue(o), (o, v) => f.SetValue(o, v));
		}
		throw new MissingMemberException(type.Name, name);
	}

	static object Add(object a, object b)
	{
		switch (a) {
			case float x: return x + Convert.ToSingle(b);
			case double x: return x + Convert.ToDouble(b);
			case Vector2 v: return v + (Vector2)b;
			case Vector3 v: return v + (Vector3)b;
			case Color c: var d = (Color)b; return new Color(c.r + d.r, c.g + d.g, c.b + d.b, c.a + d.a);
			case Quaternion q: return q * (Quaternion)b;
			default: throw new NotSupportedException("GoKit cannot tween " + a);
		}
	}

	static object Lerp(object a, object b, float t)
	{
		switch (a) {
			case float x: return x + (Convert.ToSingle(b) - x) * t;
			case double x: return x + (Convert.ToDouble(b) - x) * t;
			case Vector2 v: return v + ((Vector2)b - v) * t;
			case Vector3 v: return v + ((Vector3)b - v) * t;
			case Color c: var d = (Color)b; return new Color(c.r + (d.r - c.r) * t, c.g + (d.g - c.g) * t, c.b + (d.b - c.b) * t, c.a + (d.a - c.a) * t);
			case Quaternion q: return Quaternion.Slerp(q, (Quaternion)b, t);
			default: throw new NotSupportedException("GoKit cannot tween " + a);
		}
	}
}

public class PositionTweenProperty : AbstractTweenProperty
{
	public PositionTweenProperty(Vector3 endValue, bool isRelative = false, bool useLocalIfAvailable = false)
		: base(useLocalIfAvailable ? "localPosition" : "position", endValue, isRelative, true) { }

	public void resetWithNewEndValue(Vector3 endValue) { end = endValue; }
}

public class RotationQuaternionTweenProperty : AbstractTweenProperty
{
	public RotationQuaternionTweenProperty(Quaternion endValue, bool isRelative = false, bool useLocalIfAvailable = false)
		: base(useLocalIfAvailable ? "localRotation" : "rotation", endValue, isRelative, true) { }

	public void resetWithNewEndValue(Quaternion endValue) { end = endValue; }
}

public abstract class AbstractGoTween
{
	internal object target;
	internal float duration, delay, elapsed;
	internal GoEaseType easeType;
	internal GoUpdateType updateType;
	internal Action<AbstractGoTween> onCompleteHandler, onUpdateHandler;
	internal int bornTick;
	readonly List<Func<object, Action<float>>> snapshots = new List<Func<object, Action<float>>>();
	List<Action<float>> appliers;

	public GoTweenState state { get; private set; }
	public float timeScale { get; set; } = 1f;
	public bool killOnSceneLoad = true;

	internal AbstractGoTween(object target, float duration, GoTweenConfig config, int bornTick)
	{
		this.target = target;
		this.duration = duration;
		this.bornTick = bornTick;
		delay = config.delay;
		easeType = config.easeType;
		updateType = config.updateType;
		onCompleteHandler = config.onCompleteHandler;
		onUpdateHandler = config.onUpdateHandler;
		foreach (var p in config.properties) snapshots.Add(p.Snapshot());
	}

	internal void Tick(float deltaTime)
	{
		if (state != GoTweenState.Running) return;
		if (target is UnityEngine.Object o && o == null) { destroy(); return; }
		elapsed = Mathf.Max(0f, elapsed + deltaTime * timeScale);
		if (elapsed < delay) return;
		float t = duration > 0f ? Mathf.Min(1f, (elapsed - delay) / duration) : 1f;
		Apply(Go.Ease(easeType, t));
		onUpdateHandler?.Invoke(this);
		if (t >= 1f && state == GoTweenState.Running) Finish();
	}

	void Apply(float eased)
	{
		if (appliers == null) {
			appliers = new List<Action<float>>();
			foreach (var s in snapshots) appliers.Add(s(target));
		}
		foreach (var a in appliers) a(eased);
	}

	void Finish()
	{
		state = GoTweenState.Complete;
		Go.tweens.Remove(this);
		onCompleteHandler?.Invoke(this);
	}

	public void destroy()
	{
		if (state == GoTweenState.Destroyed) return;
		state = GoTweenState.Destroyed;
		Go.tweens.Remove(this);
	}

	public void complete()
	{
		if (state != GoTweenState.Running && state != GoTweenState.Paused) return;
		Apply(1f);
		Finish();
	}

	public void pause() { if (state == GoTweenState.Running) state = GoTweenState.Paused; }
	public void play() { if (state == GoTweenState.Paused) state = GoTweenState.Running; }

	public AbstractGoTween setOnCompleteHandler(Action<AbstractGoTween> handler)
	{
		onCompleteHandler = handler;
		return this;
	}
}

public class GoTween : AbstractGoTween
{
	internal GoTween(object target, float duration, GoTweenConfig config, int bornTick) : base(target, duration, config, bornTick) { }

	public GoTween DontKillOnLoad()
	{
		killOnSceneLoad = false;
		return this;
	}
}
