/*
 * Camera-only input for a screen that pans: two held touches start the two-finger pan and zoom
 * state, and a new single press starts a one-finger pan that hands over to the two-finger state
 * when a second finger lands.
 */
using UnityEngine;

public class LevelSelectInputSystem : BaseInputSystem {
	public PanInputState doubleTouchPanState;
	public CameraController cameraController;
	public SingleTouchPanState singleTouchPanState;

	public override void Start() {
		base.Start();
		doubleTouchPanState = new PanInputState(this, cameraController);
		singleTouchPanState = new SingleTouchPanState(this, cameraController, doubleTouchPanState);
	}

	protected override void DetectState() {
		// This uses IsTouching, not Pressed, so two fingers already down also start the two-finger
		// pan.
		if(touchOne.IsTouching && touchTwo.IsTouching) {
			doubleTouchPanState.Activate();
		}
		else if(touchOne.Pressed) {
			singleTouchPanState.Activate();
		}
	}
}
