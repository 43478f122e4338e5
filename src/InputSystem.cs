/*
 * Routes touch input into one of several input states and holds the settings, callbacks and
 * hold-to-speed-up logic those states share. DetectState picks a state from the global control
 * type. In DoubleTouchPan mode a press with a second touch pans, a press while an unlocked split
 * exists shifts it, and any other press starts a split. In the single-touch modes two touches go
 * to the alternate split state and one goes to the alternate pan state. Start builds every state,
 * so it must run before DetectState. RunSpeedup and ResetSpeedup share touchPressure, isSpeedingUp
 * and changedTime; states call the first while a press is held and the second when they end.
 */
using UnityEngine;
using System;

public class InputSystem : BaseInputSystem {
	/// Input states
	public SplitInputState splitState;
	public PanInputState panState;
	public ShiftInputState shiftState;
	public PanAltInputState singleTouchPanState;
	public SplitAltInputState doubleTouchSplitState;

	/// Various external systems
	public SplitManager splitManager;
	public CameraController cameraController;
	public TimeSpeedupVisuals speedupVisuals;
	/// This is the camera that sees 2D UI objects.
	public Camera uiCamera;

	public bool debugMode = false;
	public Action OnStartInvalidSplit;
	/// This is the callback function to see if we can split.
	public Func<Vector2,Vector2,bool> SplitValidateFunc;
	/// Allows some custom snapping behavior for splits.
	public Func<LineSegment, LineSegment> SplitSnapFunc;

	public bool logEnabledChanges = false;
	public Action OnSplitLocked;

	/// Main settings
	public PerPlatformFloat minimumSplitDragDist = new PerPlatformFloat(1.0f);
	public PerPlatformFloat minimumShiftDragDist = new PerPlatformFloat(0.5f);

	public enum ControlType {
		DoubleTouchPan = 0,
		SingleTouchPanDelayed = 1,
		SingleTouchPan = 2,
	}

	/// System status variables
	public float splitTouchScaleDistance = 1f;

	[NonSerialized] public bool changedTime = false;
	[NonSerialized] public bool canSpeedup = true;
	[NonSerialized] public bool isSpeedingUp;
	[NonSerialized] public bool isPressureSpeedingUp;
	public SmoothDampSettings pressureSmoothing = new SmoothDampSettings(0.4f);
	private float touchPressure = 0f;
	public PerPlatformBool allowHoldSpeedup = new PerPlatformBool(true);

	[Tooltip("when using single touch pan / single touch split, this is how long before the pan 'kicks in'")]
	public float panHoldDelay = 0.5f;
	[Tooltip("How far the touch must travel to convert a single touch pan into a split.")]
	public float panToSplitDist = 0.5f;
	[Tooltip("If a second touch happens this many seconds after a split has started, it switches to pan mode.")]
	public float quickPanTouchTime = 0.4f;
	public bool allowUnsplits = true;
	public bool allowSplits = true;
	public bool allowShift = true;

	private float lastEscapeTime = -1;
	/// <summary>
	/// True when we're tracking a split, and be able to move the split line.
	/// </summary>
	public bool IsSplitting {
		get {
			// When hold speedup is allowed, being in the split state is not enough: the split must
			// also be valid. When hold speedup is disallowed, being in the split state alone
			// counts.
			return CurrentState == splitState ? ((bool)allowHoldSpeedup ? splitState.IsValid : true) : false;
		}
	}

	public override void Start ()
	{
		base.Start ();
		splitState = new SplitInputState(this);
		panState = new PanInputState(this, cameraController);
		shiftState = new ShiftInputState(this);

		singleTouchPanState = new PanAltInputState(this);
		doubleTouchSplitState = new SplitAltInputState(this);

		// The debug state is set after all the regular states are built, so they still exist
		// alongside it.
		if (debugMode) SetState(new DebugInputState(this));
	}
	
	public void SetEnabled(bool val, bool disableHandles = true) {
		if (logEnabledChanges) Debug.LogWarning("Input Enabled: "+val);
		// Keeping the previous value means speedup is reset only on the enabled-to-disabled
		// change, not on every call with false.
		var wasEnabled = inputEnabled;
		InputEnabled = val;

		if (!inputEnabled && wasEnabled) {
			ResetSpeedup();
		}
	}


	public override void LateUpdate() {
		base.LateUpdate();
		if(Input.GetKeyDown(KeyCode.Escape) && !GameController.instance.isTitle && GameController.instance.pauseButtonActive) {
			// A second Escape within 0.6 s is ignored unless the game is paused, so unpausing
			// always responds. For example, Escape at t=10 pauses; another at t=10.3 still passes
			// because isPaused is true.
			if(Time.time - lastEscapeTime > 0.6f || GameController.instance.isPaused) {
				GameController.instance.OnClickPause();
				lastEscapeTime = Time.time;
			}
		}
		if (currentState != null) currentState.LateUpdate();
	}

	protected override void DetectState() {
		/// HACK: don't let us split if the splitManager thinks its busy.
		if (splitManager != null && splitManager.animator.IsBusy) return;
		if(Globals.instance.controlType == ControlType.DoubleTouchPan) {
			if(touchOne.Pressed) {
				// This re-arms speedup, which ResetSpeedup disables, so each new press in this
				// mode can speed up again.
				canSpeedup = true; changedTime = false;
				if(touchTwo.Pressed) panState.Activate();
				else if (splitManager != null && splitManager.CurrentSplit != null && !splitManager.CurrentSplit.locked) shiftState.Activate(touchOne, touchOne.currentWorldPosition);
				else splitState.Activate(touchOne, touchOne.currentWorldPosition);
			}
		}
		else if(Globals.instance.controlType == ControlType.SingleTouchPan || Globals.instance.controlType == ControlType.SingleTouchPanDelayed) {
			if(touchOne.Pressed) {
				if(touchTwo.Pressed) {
					// The split is anchored at the second finger's world position, and the first
					// touch drives it.
					doubleTouchSplitState.Activate(touchOne, touchTwo.WorldPosition);
				}
				else {
					singleTouchPanState.Activate();
				}
			}
		}
	}

	public bool CanStartNewSplit {
		// With no splitManager, only allowSplits decides.
		get {return (splitManager != null ? splitManager.CanSplit : true) && allowSplits;}
	}

	public void LockSplitLine(bool val) {
		// This requires splitManager to be set; it only warns when no split exists.
		if(splitManager.CurrentSplit == null) {
			Debug.LogWarning("Something tried to lock the split, but no split exists!");
			return;
		}
		splitManager.CurrentSplit.locked = val;
		// The callback fires only on locking, not on unlocking.
		if(val && OnSplitLocked != null) OnSplitLocked();
		// Line visuals are shown enabled exactly when the split is unlocked.
		splitManager.CurrentSplit.lineVisuals.ShowEnabled(!val);
	}
	public void ToggleLockSplitLine() {
		if(splitManager.CurrentSplit != null) LockSplitLine(!splitManager.CurrentSplit.locked);
	}
	public static bool IsPressureSupported {
		get {return Input.touchPressureSupported;}
	}

	public void RunSpeedup(float pressTime, int touchIndex) {
		// canSpeedup stays false after ResetSpeedup until DetectState re-arms it on a new press.
		if (!canSpeedup) return;
		if ((bool)allowHoldSpeedup == false) return;
		/// HACK: don't let us speed up on ARMode
		if(ARController.IsARMode) return;
		if(GameController.instance != null && GameController.instance.winning) {
			return;
		}

		float delta = Time.time - pressTime;
		bool supportsPressure = IsPressureSupported;
		if(supportsPressure) {
			float rawPressure = TouchUtil.TouchPressure(touchIndex);
			// Pressure is smoothed only after the press is older than 0.1 s; before that
			// touchPressure keeps its previous value.
			if(delta > 0.1f) {
				touchPressure = pressureSmoothing.GetValue(touchPressure, rawPressure);
			}
			// isPressureSpeedingUp is true only on the frame speedup starts; on later frames
			// isSpeedingUp is already true, so this falls to the else branch.
			if(!isSpeedingUp && touchPressure > 0.3f) {
				isSpeedingUp = true;
				isPressureSpeedingUp = true;
			}
			else {
				isPressureSpeedingUp = false;
			}
		}
		else {
			isPressureSpeedingUp = false;
		}
		if(isSpeedingUp && supportsPressure) {
			// Pressure 0.5 gives timeScale 2, and pressure 1 gives 3.
			Time.timeScale = 1+touchPressure*2;
			// This marks that timeScale was changed here, so ResetSpeedup knows to restore it.
			changedTime = true;
		}
	}

	public void ResetSpeedup() {
		touchPressure = 0;
		canSpeedup = false;
		isSpeedingUp = false;
		isPressureSpeedingUp = false;
		// A timeScale of 0 is left untouched, and scale is restored only if RunSpeedup changed it.
		if(changedTime && Time.timeScale != 0) {
			Time.timeScale = 1f;
		}
	}

	public void TapOnNearbyObject(Vector3 worldPos, Vector3 screenPos) {
		TapObjectSystem.TapNearbyObjects(worldPos, screenPos);
	}
}
