/*
 * Two-finger gesture that pans, pinch-zooms and rotates either the camera or, when an AR
 * controller exists, the AR root. Activate resets any speedup, deactivates both touches and
 * records starting positions, distance, angle, FoV and camera position. Each Update ends the
 * gesture if either finger lifts. Otherwise it applies zoom from the change in finger distance,
 * pan from the movement of the finger midpoint, and rotation from the change in finger angle.
 * EndPan compares totals since the start to decide whether to disable the critter tracker. It then
 * passes the tracked pan and rotation values to the camera controller.
 */
using UnityEngine;

public class PanInputState : BaseInputSystem.InputState {
	public CameraController cameraController;
	public bool throwVelocity;
	
	Vector3 panStartPosOne, panStartPosTwo;
	Vector3 lastPanPosOne, lastPanPosTwo;
	float initialDistance;
	float initialAngle;
	float lastFrameAngle;
	float initialFoV;
	Vector3 initialCamPos;
	float panStartTime = -1;
	bool pastZoomThreshold = false;
	public VelocityTracker veloTracker = VelocityTracker.Create(3);
	public VelocityTracker rotationVeloTracker = VelocityTracker.Create(3);

	public PanInputState(BaseInputSystem system, CameraController cameraController) : base(system) {
		this.cameraController = cameraController;
	}

	public override void Activate() {
		if(system is InputSystem) {
			(system as InputSystem).ResetSpeedup();
		}
		system.SetState(this);
		system.touchOne.Deactivate();
		system.touchTwo.Deactivate();
		StartPan();
	}

	public override void Update ()
	{
		bool oneReleased = touchOne.Released;
		bool twoReleased = touchTwo.Released;
		if(oneReleased || twoReleased) {
			EndPan();
			touchOne.Deactivate();
			touchTwo.Deactivate();
			system.SetState(null);
		}
		else {
			UpdatePan();
		}
	}

	public override void LateUpdate() {
		system.touchOne.UpdateVisuals();
		system.touchTwo.UpdateVisuals();
	}

	void StartPan() {
		// Start positions come from raw touch indices 0 and 1 through TouchUtil.
		panStartPosOne = (Vector3)TouchUtil.TouchPosition(0);
		panStartPosTwo = (Vector3)TouchUtil.TouchPosition(1);
		lastPanPosOne = panStartPosOne;
		lastPanPosTwo = panStartPosTwo;
		initialDistance = Vector2.Distance(panStartPosOne, panStartPosTwo);
		initialAngle = ((Vector2)(panStartPosOne-panStartPosTwo)).VectorToRad();
		initialFoV = cameraController.targetFoV;
		initialCamPos = cameraController.xform.position;
		lastFrameAngle = initialAngle;
		panStartTime = Time.time;
		pastZoomThreshold = false;
		cameraController.OnStartPan();
	}

	void UpdatePan() {
		Vector3 posOne = (Vector3)touchOne.currentPosition;
		Vector3 posTwo = (Vector3)touchTwo.currentPosition;
		float distance = Vector2.Distance(posOne, posTwo);
		float difDistance = distance-initialDistance;
		if(GameController.instance.arController != null) {
			float deltaDistance = difDistance*cameraController.zoomScaler;
			GameController.instance.arController.OnZoom(deltaDistance);
			// In AR mode the reference distance is reset every frame, so each zoom step is per
			// frame. In camera mode it stays fixed, so zoom is cumulative from the start.
			initialDistance = distance;
		}
		else if(cameraController.allowZoom) {
			// pastZoomThreshold latches. After the spread first exceeds minimumZoomDist, zoom
			// keeps following even if the spread falls back under it.
			if(Mathf.Abs(difDistance) > cameraController.minimumZoomDist || pastZoomThreshold) {
				pastZoomThreshold = true;
				float deltaDistance = difDistance*cameraController.zoomScaler;
				float goalFoV = initialFoV + deltaDistance;
				Vector2 center = (touchOne.currentPosition+touchTwo.currentPosition)*0.5f;
				// The goal is measured from initialFoV, so only the gap to the current target is
				// applied. For example, initialFoV 60, a spread of 100 and zoomScaler 0.1 give a
				// goal of 70; if targetFoV is already 68, the zoom is 2.
				cameraController.ZoomToTarget(goalFoV-cameraController.targetFoV, center);
			}
		}
		// The midpoints for this frame and the previous frame both go through the current camera,
		// so the delta is finger motion only.
		Vector3 avgPos = (system.GetWorldPoint(posOne) + system.GetWorldPoint(posTwo))*0.5f;
		Vector3 lastAvgPos = (system.GetWorldPoint(lastPanPosOne) + system.GetWorldPoint(lastPanPosTwo))*0.5f;
		Vector3 delta = avgPos-lastAvgPos;
		delta.z = 0;
		delta.x *= cameraController.panScaler;
		delta.y *= cameraController.panScaler;
		veloTracker.AddValue(delta);
		if(GameController.instance.arController == null) {
			cameraController.AddPanShift((Vector2)delta);
		}
		else {
			// Pan the AR Root based on delta.
			GameController.instance.arController.Pan((Vector2)delta);
			// Determine current angle and the necessary adjustment in rotation.
			float currentAngle = ((Vector2)(posOne-posTwo)).VectorToRad();
			// DeltaAngle gives the shortest signed difference in degrees, so crossing the ±180
			// boundary does not produce a near-360 jump.
			float deltaAngle = (Mathf.DeltaAngle(currentAngle*Mathf.Rad2Deg, lastFrameAngle*Mathf.Rad2Deg));
			lastFrameAngle = currentAngle;
			// Apply rotation to AR Root.
			GameController.instance.arController.Rotate(deltaAngle);
			rotationVeloTracker.AddValue(new Vector3(deltaAngle,0,0));
		}
		if(cameraController.allowRotation) {
			float currentAngle = ((Vector2)(posOne-posTwo)).VectorToRad();
			float deltaAngle = (Mathf.DeltaAngle(currentAngle*Mathf.Rad2Deg, lastFrameAngle*Mathf.Rad2Deg));
			lastFrameAngle = currentAngle;
			Camera cam = system.worldCamera;
			// The camera rotates about world Z around the midpoint of the two fingers.
			cam.transform.RotateAround(avgPos, Vector3.forward, deltaAngle);
			rotationVeloTracker.AddValue(new Vector3(deltaAngle,0,0));
		}
		lastPanPosOne = posOne;
		lastPanPosTwo = posTwo;
	}

	void EndPan() {
		float deltaFoV = cameraController.targetFoV-initialFoV;
		Vector3 deltaPos = cameraController.xform.position-initialCamPos;
		float panTime = Time.time-panStartTime;
		Debug.Log("deltaFoV "+deltaFoV+"  deltaPos "+(deltaPos.magnitude)+"   totalPanTime "+panTime);
		// Long gestures need only small totals. A 6-degree FoV change over 0.5 s disables
		// tracking; a gesture of 0.4 s or less needs more than 40 degrees or more than 20 units.
		if((Mathf.Abs(deltaFoV) > 5f || deltaPos.magnitude > 2f) && panTime > 0.4f) {
			if(GameController.instance.critterTracker != null) {
				GameController.instance.critterTracker.Disable();
			}
		}
		else if(Mathf.Abs(deltaFoV) > 40f || deltaPos.magnitude > 20f) {
			if(GameController.instance.critterTracker != null) {
				GameController.instance.critterTracker.Disable();
			}
		}
		cameraController.OnEndPan();
		cameraController.throwVelocity = (Vector2)veloTracker.Get;
		cameraController.throwRotation = rotationVeloTracker.Get.x;
	}
}
