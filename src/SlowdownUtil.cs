using UnityEngine;

/// <summary>
/// One global time-scale tween at a time, run on unscaled time since the scale may reach 0.
/// </summary>
public static class SlowdownUtil
{
	class TimeScaleTarget
	{
		public float TimeScale {
			get { return Time.timeScale; }
			set { Time.timeScale = value; }
		}
	}

	static readonly TimeScaleTarget target = new TimeScaleTarget();
	static GoTween tween;

	public static void TweenTimeScale( float targetScale, float duration, GoEaseType ease )
	{
		Kill();
		if ( duration <= 0f ) {
			Time.timeScale = targetScale;
			return;
		}
		tween = Go.to( target, duration, new GoTweenConfig().floatProp( "TimeScale", targetScale ).setEaseType( ease ).setUpdateType( GoUpdateType.TimeScaleIndependentUpdate ) );
	}

	public static void Kill()
	{
		if ( tween != null ) {
			tween.destroy();
			tween = null;
		}
	}
}
