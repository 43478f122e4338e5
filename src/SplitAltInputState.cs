/*
 * Split state for the single-touch control types: the caller supplies the anchor,
 * validDistanceScaler is zero, and after the base activation the other touch is activated at the
 * anchor and then the primary touch. OnInvalidSecondTouch is overridden to do nothing.
 */
using UnityEngine;

public class SplitAltInputState : SplitInputState {
	public InputSystem system;
	public SplitAltInputState(InputSystem system) : base(system) {
		validDistanceScaler = 0;
		this.system = system;
	}
	
	public override void Activate(BaseInputSystem.TouchData primaryTouch, Vector3 anchorPos) {
		base.Activate(primaryTouch, anchorPos);
		Debug.Log("SplitAltInputState::Activate set anchor pos to "+anchorPos+". activate primary touch at "+primaryTouch.currentWorldPosition);
		this.anchorPos = anchorPos;
		primaryTouch.otherTouch.Activate(anchorPos, true);
		primaryTouch.Activate();
	}
	
	protected override void OnInvalidSecondTouch() {
	}
}
