using UnityEngine;

/// <summary>
/// Debug gesture state: logs presses and releases, and draws the touches and the line between
/// them, instead of acting on the world.
/// </summary>
public class DebugInputState : BaseInputSystem.InputState {
	public DebugInputState (BaseInputSystem system) : base(system) {
	}

	public override void Update () {
		LogEdges(touchOne);
		LogEdges(touchTwo);
		if(touchOne.IsTouching && touchTwo.IsTouching) {
			Debug.DrawLine(touchOne.currentWorldPosition, touchTwo.currentWorldPosition, Color.yellow);
		}
	}

	void LogEdges (BaseInputSystem.TouchData touch) {
		if(touch.Pressed) Debug.Log("Touch " + touch.index + " pressed at " + touch.currentPosition + " / " + touch.currentWorldPosition);
		if(touch.Released) Debug.Log("Touch " + touch.index + " released after " + touch.DistanceFromWorldPress + " world units");
		if(touch.IsTouching) DebugUtil.DebugDrawCircle(touch.currentWorldPosition, 0.25f, Color.cyan);
	}
}
