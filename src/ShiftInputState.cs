/*
 * Drags the current split line sideways once the touch moves far enough from its anchor. Activate
 * records the touch, anchor and press time, and shows the other touch's visuals at the anchor. If
 * the main finger lifts while the other is still down and twoTouchSplitting is on, the shift
 * continues on the other finger with a new anchor. Otherwise the state deactivates, and a short
 * press that ends near its anchor counts as a quick tap for the split state. Before the drag
 * threshold is reached, holding can run speedup, and a second press switches to panning.
 */
using UnityEngine;

public class ShiftInputState : BaseInputSystem.InputState {
	
	protected SplitManager splitManager;
	protected BaseInputSystem.TouchData primaryTouch;
	protected Vector3 anchorPos;
	protected float pressTime = 0f;
	private bool isShifting = false;
	public InputSystem system;
	private bool valid = false;
	
	public ShiftInputState(InputSystem system) : base(system) {
		this.splitManager = system.splitManager;
		this.system = system;
	}

	public virtual void Activate(BaseInputSystem.TouchData primaryTouch, Vector3 anchorPos) {
		system.SetState(this);
		this.primaryTouch = primaryTouch;
		this.anchorPos = anchorPos;
		pressTime = Time.time;
		primaryTouch.otherTouch.Deactivate();
		primaryTouch.otherTouch.visuals.UpdatePosition(anchorPos);
		valid = false;
		isShifting = false;
	}

	public Vector3 GetTouchWorldPos(BaseInputSystem.TouchData touchData) {
		// In AR mode the screen position is projected onto the AR main plane.
		if (ARController.IsARMode) return GameController.instance.arController.ScreenToMainPlane(touchData.currentPosition);
		else return touchData.currentWorldPosition;
	}
	
	public override void Update ()
	{
		if(primaryTouch.Released) {
			if(primaryTouch.otherTouch.IsTouching && Globals.instance.twoTouchSplitting) {
				anchorPos = GetTouchWorldPos(primaryTouch);
				primaryTouch = primaryTouch.otherTouch;
				primaryTouch.otherTouch.visuals.UpdatePosition(anchorPos);
			}
			else {
				Deactivate();
				// The state is deactivated before the test. With minimumShiftDragDist 0.5, a
				// release 0.3 away within quickHandlePressUnsplitTime counts as a quick tap.
				bool endedWhereTheyBegan = (Vector2.Distance(GetTouchWorldPos(primaryTouch), anchorPos) < (float)system.minimumShiftDragDist);
				if(Time.time - primaryTouch.downTime <= splitManager.input.quickHandlePressUnsplitTime && endedWhereTheyBegan) {
					OnQuickTap();
				}
				return;
			}
		}
		if(!valid) {
			float deltaDist = Vector2.Distance(GetTouchWorldPos(primaryTouch), anchorPos);
			// The shift does not begin on a frame where pressure speedup is starting.
			if(deltaDist > (float)system.minimumShiftDragDist && !system.isPressureSpeedingUp) {
				SplitData split = GameController.instance.splitManager.CurrentSplit;
				// The side of the split line the finger is on chooses which side shifts; AR mode
				// may override it.
				bool side = split.splitLine.GetSide(GetTouchWorldPos(primaryTouch));
				if(ARController.IsARMode) {
					side = GameController.instance.arController.OnStartShift(primaryTouch.currentPosition, side);
				}
				GameController.instance.splitManager.input.BeginShifting(side);
				split.IsUsed = true;
				isShifting = true;
				valid = true;
				// Once shifting begins, speedup is stopped and disarmed for the rest of this
				// press.
				system.ResetSpeedup();
			}
			else {
				system.RunSpeedup(pressTime, primaryTouch.index);
			}
		}
		// A second finger switches to panning only before the shift has begun.
		if(primaryTouch.otherTouch.Pressed && !valid) {
			EndShifting();
			isShifting = false;
			system.panState.Activate();
		}
	}

	void OnQuickTap() {
		system.splitState.OnQuickTap();
	}
	
	public override void Abort() {
		Deactivate();
	}

	protected virtual void OnInvalidSecondTouch() {
		
	}

	void Deactivate() {
		system.SetState(null);
		touchOne.visuals.Deactivate();
		touchTwo.visuals.Deactivate();
		system.ResetSpeedup();
		EndShifting();
	}

	private void EndShifting() {
		if(isShifting) {
			SplitManager splitManager = GameController.instance.splitManager;
			splitManager.input.EndShifting();
			isShifting = false;
			if(Globals.instance.autoLockOnShiftRelease) {
				// After a shift ends, the line locks when the global setting asks for it, which
				// also fires OnSplitLocked.
				system.LockSplitLine(true);
			}
		}
	}
}
