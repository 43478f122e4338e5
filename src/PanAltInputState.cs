/*
 * One-finger camera pan for the single-touch control types, which can turn into a split. Activate
 * starts the pan and sets a hold delay. The delay is zero in SingleTouchPan mode or when
 * panHoldDelay is not positive. While the delay runs, a drag of panToSplitDist or more hands the
 * touch to the alternate split state, anchored at the press point. A second press does the same at
 * any time. Camera movement starts only after the delay, and release ends the pan and clears the
 * state. isPanning guards StartPan and EndPan so each runs once per pan.
 */
using UnityEngine;

public class PanAltInputState : BaseInputSystem.InputState {
	public CameraController cameraController;
	private float delay = 0f;
	private Vector3 lastScreenPos;
	private bool isPanning = false;
	public InputSystem system;

	public PanAltInputState(InputSystem system) : base(system) {
		cameraController = system.cameraController;
		this.system = system;
	}

	public override void Activate() {
		system.SetState(this);
		system.touchOne.Activate();
		StartPan();
		if(system.panHoldDelay <= 0 || Globals.instance.controlType == InputSystem.ControlType.SingleTouchPan) {
			delay = 0;
		}
		else {
			delay = system.panHoldDelay;
		}
	}

	public override void Update ()
	{
		if(delay > 0) {
			delay -= Time.deltaTime;
			// delay is rechecked after decrementing, so the drag test applies only inside the hold
			// window. With panHoldDelay 0.5 and panToSplitDist 0.5, a 0.6-unit drag at 0.3 s
			// becomes a split.
			if(delay > 0 && touchOne.DistanceFromWorldPress >= system.panToSplitDist) {
				Debug.Log("panAlt switch to split because: touchTwo was Pressed");
				system.doubleTouchSplitState.Activate(touchOne, touchOne.downWorldPosition);
				EndPan();
				return;
			}
		}
		if(touchTwo.Pressed) {
			Debug.Log("panAlt switch to split because: touchTwo was Pressed");
			system.doubleTouchSplitState.Activate(touchOne, touchOne.downWorldPosition);
			EndPan();
			return;
		}
		if(system.touchOne.Released) {
			EndPan();
			system.touchOne.Deactivate();
			system.SetState(null);
		}
		else if(delay <= 0) {
			// While the hold delay is still running, the camera does not move.
			UpdatePan();
		}
	}

	public override void LateUpdate() {
		system.touchOne.UpdateVisuals();
	}

	void StartPan() {
		if(isPanning) return;
		isPanning = true;
		// Stores a screen position; UpdatePan converts both ends to world points.
		lastScreenPos = touchOne.ScreenPosition;
		Go.killAllTweensWithTarget(cameraController);
		// A zoom-in toward zoomFoV is tweened at the start, after killing any earlier camera
		// tween; EndPan tweens back to minFoV.
		Go.to(cameraController, cameraController.zoomStartTween.duration, cameraController.zoomStartTween.Config.floatProp("TargetFoV", cameraController.zoomFoV));
		cameraController.OnStartPan();
	}
	
	void UpdatePan() {
		if(!isPanning) return;
		Vector3 pos = touchOne.ScreenPosition;
		// Both screen points are converted through the current camera, so the delta reflects only
		// finger movement on screen.
		Vector3 dir = system.GetWorldPoint(pos) - system.GetWorldPoint(lastScreenPos);
		dir.z = 0;
		dir.x *= cameraController.panScaler;
		dir.y *= cameraController.panScaler;
		cameraController.AddPanShift((Vector2)dir);
		lastScreenPos = touchOne.ScreenPosition;
	}
	
	void EndPan() {
		if(!isPanning) return;
		isPanning = false;
		cameraController.OnEndPan();
		Go.killAllTweensWithTarget(cameraController);
		Go.to(cameraController, cameraController.zoomEndTween.duration, cameraController.zoomEndTween.Config.floatProp("TargetFoV", cameraController.minFoV));
	}
}
