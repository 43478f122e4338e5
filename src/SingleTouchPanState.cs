/*
 * One-finger camera pan with a hand-over to a two-finger state. A second press ends the pan
 * without a throw and activates that state. Release ends the pan, passes the tracked velocity to
 * the camera, and clears the state. Abort also ends without a throw. Each pan starts with a fresh
 * velocity tracker.
 */
using UnityEngine;

public class SingleTouchPanState : BaseInputSystem.InputState {
	public CameraController cameraController;
	public BaseInputSystem.InputState doubleTouchState;
	Vector3 lastScreenPos;
	bool isPanning = false;
	VelocityTracker veloTracker = VelocityTracker.Create(2);
	
	public SingleTouchPanState(BaseInputSystem system, CameraController cameraController, BaseInputSystem.InputState doubleTouchState) : base(system) {
		this.cameraController = cameraController;
		this.doubleTouchState = doubleTouchState;
		this.system = system;
	}
	
	public override void Activate() {
		system.SetState(this);
		system.touchOne.Activate();
		StartPan();
	}

	public override void Abort() {
		if(isPanning) {
			EndPan(false);
		}
	}
	
	public override void Update ()
	{
		if(touchTwo.Pressed) {
			EndPan(false);
			doubleTouchState.Activate();
		}
		else if(touchOne.Released) {
			EndPan();
			system.SetState(null);
		}
		else {
			UpdatePan();
		}
	}

	public override void LateUpdate() {
	}
	
	void StartPan() {
		if(isPanning) return;
		isPanning = true;
		// A new tracker keeps samples from an earlier pan out of this pan's throw.
		veloTracker = VelocityTracker.Create(2);
		lastScreenPos = touchOne.ScreenPosition;
		cameraController.OnStartPan();
	}
	
	void UpdatePan() {
		if(!isPanning) return;
		Vector3 pos = touchOne.ScreenPosition;
		Vector3 dir = system.GetWorldPoint(pos)-system.GetWorldPoint(lastScreenPos);
		dir.z = 0;
		dir.x *= cameraController.panScaler;
		dir.y *= cameraController.panScaler;
		veloTracker.AddValue(dir);
		cameraController.AddPanShift((Vector2)dir);
		lastScreenPos = touchOne.ScreenPosition;
	}
	
	void EndPan(bool throwVelocity = true) {
		if(!isPanning) return;
		isPanning = false;
		cameraController.OnEndPan();
		// band-aid to prevent throwVelocity from being used again
		if(throwVelocity) {
			cameraController.throwVelocity = (Vector2)veloTracker.Get;
		}
	}
}
