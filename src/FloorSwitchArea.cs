/*
 * Acts as a one-occupant pressure switch: entering activates it and exiting deactivates it, each
 * with its own sound. ShowState tweens the button top down by buttonPressOffset when true and back
 * when false, through the moving platform when there is one.
 */
using UnityEngine;

// pre-requsite: Before this is added, the area must be built.
public class FloorSwitchArea : SwitchArea {
	public SplittableMesh buttonTop;
	public Vector3 buttonPressOffset;
	public SuperSimpleTweenSettings buttonPressTween;
	Vector3 buttonTopOriginalPosition;
	public bool playLoopWhenActive = true;

	protected void Start() {
		buttonTopOriginalPosition = buttonTop.xform.position;
	}

	protected override void OnEnter() {
		Activate();
		buttonTop.SFXTrigger( AudioLibrary.instance.buttonEngage );
	}

	protected override void OnExit() {
		Deactivate();
		buttonTop.SFXTrigger( AudioLibrary.instance.buttonDisengage );
	}

	protected override void ShowState( bool val ) {
		// The offset is given in the area's local space and converted to world space, so it
		// follows the area's rotation and scale.
		Vector3 offset = val ? xform.TransformVector( buttonPressOffset ) : Vector3.zero;
		Vector3 newPos = buttonTopOriginalPosition + offset;
		if( buttonTop.movingPlatform != null ) {
			buttonTop.movingPlatform.TweenLocalOffset( offset, buttonPressTween.duration, buttonPressTween.easeType );
		}
		else {
			buttonTop.TweenPosition( newPos, buttonPressTween.duration, buttonPressTween.easeType, true );
		}
	}
}
