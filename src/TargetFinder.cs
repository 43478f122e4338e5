/*
 * Places an AR focus plane, preview cube and dashed cube where a target would land, and sets the
 * world scale from distance. Every frame, UpdateFocusPlane hit-tests a point below screen center
 * against ARKit planes or feature points. When nothing is hit, it falls back to a horizontal plane
 * through the averaged floor. It keeps rolling averages of floor hits and of points projected
 * ahead of the camera, and several heuristics choose floor or midair, tweening TargetModeVal
 * toward -1 or 1. Update then positions the cubes and fades the dashed cube by that value, while
 * RunAutoscale writes scaleLink.scale. Anchor events keep one GameObject per plane id and tween
 * arTarget's height onto a nearby plane.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR.iOS;

public class TargetFinder : MonoBehaviour
{

	UnityARSessionNativeInterface arSession;
	public Camera arCamera;
	public Transform focusPlane;
	public Transform previewCube;
	public DashedLineCube dashedCube;
	public ARController controller;
	public CameraScaleLink scaleLink;

	public bool hasFeatureData = false;
	public bool hasPlaneData = false;
	public bool isShowing;

	/// <summary>
	/// Size of the rolling floor window. IsInitialized needs it to be full, which takes 14 frames
	/// with a floor hit.
	/// </summary>
	private const int NUM_AVG_POSITIONS = 14;
	private const int NUM_AVG_AIR_POSITIONS = 8;

	public Vector3 targetRect;

	public float midairScale = 100;
	public float autoScaleScaler = 57;
	public float scaleScaler = 1;
	public float minAutoScaler = 30;
	public float maxAutoScaler = 300;
	public float distanceScaler = 1;

	public SuperSimpleTweenSettings changeTween = new SuperSimpleTweenSettings(1, GoEaseType.SineInOut);

	public bool isMidairHit = false;

	public float midairProjectDist = 1;
	public float midairYthreshold = -0.4f;
	public float floorMaxDistThreshold = 10;

	private Vector3 lastAvgAirPos = Vector3.zero;
	private Vector3 lastFloorHitPos = Vector3.zero;
	private Vector3 lastAvgFloorPos = Vector3.zero;

	// Use this for initialization
	void Start()
	{
		arSession = UnityARSessionNativeInterface.GetARSessionNativeInterface();

	}

	// set physical target size/dimensions in Unity world units
	public void SetTargetRect (Vector3 size)
	{
		// Sizes are divided by the current scale, so a size of (100,50,100) at scale 50 gives a
		// cube of (2,1,2) and a focus plane of (0.2,0.1,0.2).
		targetRect = size;
		if (previewCube != null) {
			previewCube.localScale = size / (scaleLink.scale * 1);
			dashedCube.Generate();
			dashedCube.SwitchTargetType(IsMidairTarget);
		}
		focusPlane.localScale = (size / scaleLink.scale) / 10;
	}

	/// <summary>
	/// Both lists are used as fixed-size FIFO windows: once full, the oldest entry is dropped
	/// before each add.
	/// </summary>
	List<Vector3> averagePositions = new List<Vector3>(NUM_AVG_POSITIONS);
	List<Vector3> averageAirPositions = new List<Vector3>(NUM_AVG_AIR_POSITIONS);

	// an initial foundational plane data has been found
	public bool IsInitialized {
		get {
			return (hasFeatureData || hasPlaneData) && averagePositions.Count >= NUM_AVG_POSITIONS;
		}
	}

	public void Reset ()
	{
		// lastAvgFloorPos and lastFloorHitPos are kept, so the infinite-plane fallback still uses
		// the old floor height until new hits arrive.
		averagePositions.Clear();
		averageAirPositions.Clear();
		hasFeatureData = false;
		hasPlaneData = false;
	}

	// Update is called once per frame
	void Update()
	{
		// The focus plane is updated even while hidden, so the averages keep filling before
		// ShowPlane is called.
		UpdateFocusPlane();
		if (!isShowing) return;

		if (previewCube != null && isShowing) {
			// The cube is lifted by half its height so it rests on the plane instead of being
			// centered in it.
			previewCube.position = focusPlane.position + new Vector3(0, previewCube.localScale.y * 0.5f, 0);
			previewCube.rotation = focusPlane.rotation;
		}
		if (dashedCube != null && isShowing) {
			dashedCube.transform.position = focusPlane.position + new Vector3(0, previewCube.localScale.y * 0.5f, 0);
			dashedCube.transform.rotation = focusPlane.rotation;
		}
		RunModeSwitch();
		RunAutoscale();
		// Reapplied every frame because RunAutoscale has just changed the scale that SetTargetRect
		// divides by.
		SetTargetRect(targetRect);
	}

	/// <summary>
	/// Tweened between -1 (floor) and 1 (midair) and reset to 0 by ShowPlane. Only its sign picks
	/// the mode, so a switch takes effect halfway through the tween.
	/// </summary>
	float targetModeVal = 0f;

	public float TargetModeVal {
		get {
			return targetModeVal;	
		}
		set {
			targetModeVal = value;
		}
	}

	public bool IsMidairTarget {
		get {
			return targetModeVal > 0;
		}
	}

	private void RunModeSwitch()
	{
		// Using the absolute value makes the dashed cube fade out as the value crosses zero and
		// fade back in on the new side.
		dashedCube.Alpha = Mathf.Abs(targetModeVal);
	}

	private GoTween tween;

	/// <summary>
	/// Any running tween is destroyed first so two tweens don't fight over TargetModeVal. It uses
	/// unscaled time, so it still runs when the time scale is zero.
	/// </summary>
	void GotoModeVal (bool inAir)
	{
		if (tween != null) {
			tween.destroy();
		}

		tween = Go.to(this, changeTween.duration, Go.GetConfig
			.floatProp("TargetModeVal", inAir ? 1 : -1)
			.setEaseType(changeTween.easeType)
			.setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
		);
	}

	/// <summary>
	/// Scale is inversely proportional to distance from the floor: at 1.9 units with default
	/// settings it is 57 / 1.9 = 30. Distances under 0.1 are raised to 0.1, giving 570 before the
	/// clamp.
	/// </summary>
	public float FloorAutoScale {
		get {
			var distance = Vector3.Distance(scaleLink.arCamera.transform.position, lastAvgFloorPos);
			distance = Mathf.Pow(distance, distanceScaler);
			distance = Mathf.Max(0.1f, distance);
			var scale = 1 / distance * autoScaleScaler;
			return scale;
		}
	}

	/// <summary>
	/// Midair uses the fixed midairScale. Either result is multiplied by scaleScaler and clamped to
	/// [minAutoScaler, maxAutoScaler], by default [30, 300].
	/// </summary>
	private void RunAutoscale()
	{
		float scale = FloorAutoScale;

		if (IsMidairTarget) {
			scale = midairScale;
		}

		scale *= scaleScaler;
		scale = Mathf.Clamp(scale, minAutoScaler, maxAutoScaler);

		scaleLink.scale = scale;
	}

	private void UpdateFocusPlane()
	{
		// The previous result is kept so a mode tween starts only when the floor/midair decision
		// changes.
		bool lastHitMidair = isMidairHit;

		Vector3 pos;
		Quaternion rotation;
		bool hitAnyFloor = false;
		isMidairHit = false;
		Vector3 newMidairPos = Vector3.zero;
		Quaternion newWallRotation;

		// hit a plane object
		var downOffset = 0.35f;

		// Viewport y of 0.35 samples a point below screen center. HitTest leaves lastHitAnchor
		// non-null only for a hit on an existing plane, which is how plane data is told apart from
		// feature points.
		if (HitTest(new Vector3(0.5f, downOffset, 0), out pos, out rotation)) {
			hitAnyFloor = true;
			if (lastHitAnchor != null) {
				hasPlaneData = true;
			} else {
				hasFeatureData = true;
			}
		} else {
			// raycast to infinite plane
			var currentPosition = lastAvgFloorPos;
			// Before any floor is known, lastAvgFloorPos is zero, so the fallback plane lies at
			// height 0.
			if (HitTestInfinitePlane(new Vector3(0.5f, downOffset, 0), currentPosition, out pos)) {
				hitAnyFloor = true;
			}
		}

		if (hitAnyFloor) {
			
			if (averagePositions.Count == NUM_AVG_POSITIONS) {
				averagePositions.RemoveAt(0);	
			}
			averagePositions.Add(pos);

			lastFloorHitPos = pos;
		}

		if (averagePositions.Count > 0) {
			
			// average the floor positions
			var avgFloorPos = new Vector3();
			for (int i = 0; i < averagePositions.Count; i++) {
				avgFloorPos += averagePositions[i];
			}
			avgFloorPos /= averagePositions.Count;
			lastAvgFloorPos = avgFloorPos;
		} else {
			// Reached only before any floor sample exists. It then keeps the last raw hit, which
			// starts at zero.
			lastAvgFloorPos = lastFloorHitPos;
		}


		// The midair point lies midairProjectDist ahead of the camera and is lowered by half the
		// target height in world units. For example, targetRect.y 100 at scale 50 lowers it by 1.
		newMidairPos = (arCamera.transform.position) + arCamera.transform.forward * midairProjectDist;
		newMidairPos.y -= this.targetRect.y * 0.5f / scaleLink.scale;
		newWallRotation = Quaternion.LookRotation(arCamera.transform.forward, Vector3.up);

		// midair target hit
		if (averageAirPositions.Count == NUM_AVG_AIR_POSITIONS) {
			averageAirPositions.RemoveAt(0);	
		}
		averageAirPositions.Add(newMidairPos);

		if (averageAirPositions.Count > 0) {
			// average the air positions
			var avgAirPos = new Vector3();
			for (int i = 0; i < averageAirPositions.Count; i++) {
				avgAirPos += averageAirPositions[i];
			}
			avgAirPos /= averageAirPositions.Count;
			lastAvgAirPos = avgAirPos;
		} else {
			lastAvgAirPos = newMidairPos;
		}




		// gotta start the midair mode system
		var isHittingWall = false;

		var fDist = arCamera.transform.position.y - lastAvgFloorPos.y;

		// floor is really far out / downward angle
		if (arCamera.transform.forward.y > midairYthreshold) {
			isHittingWall = true;
		}

		// floor is really far away
		if (Vector3.Distance(lastAvgFloorPos, arCamera.transform.position) > floorMaxDistThreshold) {
			isHittingWall = true;
		}

		// pointing very upwards
		if (arCamera.transform.forward.y >= -0.1f) {
			isHittingWall = true;
		}	

		// user is below floor
		if (fDist < 0) {
			isHittingWall = true;
		}

		// hit distance is really far apart
		// ie at a shallow angle
		if (Vector3.Distance(lastAvgFloorPos, arCamera.transform.position) > (midairProjectDist * 1.5f)) {
			isHittingWall = true;
		}

		if (isHittingWall) {
			isMidairHit = true;
		}

		if (isMidairHit != lastHitMidair) {
			GotoModeVal(isMidairHit);
		}

		// Follows the tweened mode rather than isMidairHit, so the plane jumps between the floor
		// and air averages at the tween's midpoint.
		if (IsMidairTarget) {
			focusPlane.position = lastAvgAirPos;
		} else {
			focusPlane.position = lastAvgFloorPos;
		}

		// rotate to face camera
		var relativePos = focusPlane.position - arCamera.transform.position;
		// Because the yaw is 90° minus the XZ angle of the offset, the plane's forward axis points
		// horizontally from the camera toward it. A plane straight ahead on +z gives atan2(1,0) =
		// 90°, so the yaw is 0.
		var yaw = -Mathf.Atan2(relativePos.z, relativePos.x) * Mathf.Rad2Deg;
		focusPlane.localEulerAngles = new Vector3(0, yaw + 90, 0);

		// While showing, the focus plane is visible only for floor hits and hidden in midair.
		if (!isMidairHit) {

			if (isShowing) {
				focusPlane.gameObject.SetActive(true);
			}

		} else {
			if (isShowing) {
				focusPlane.gameObject.SetActive(false);
			}

		}




	}

	string lastHitAnchor = null;
	string anchoredPlane = null;
	GoTween anchorTween;

	/// <summary>
	/// Existing planes within their extent are tried first, taking the first result and recording
	/// its anchor id. Otherwise the first feature point between 0.2 and 2 units away is used. On
	/// failure it returns a zero position and identity rotation.
	/// </summary>
	bool HitTest(Vector3 viewportPos, out Vector3 outputPosition, out Quaternion outputRotation)
	{

		ARPoint viewPt = new ARPoint{x = viewportPos.x, y = viewportPos.y};

		lastHitAnchor = null;

		List<ARHitTestResult> hitResults = arSession.HitTest(viewPt, ARHitTestResultType.ARHitTestResultTypeExistingPlaneUsingExtent);
		if (hitResults.Count > 0)
		{
			var first = hitResults[0];
			lastHitAnchor = first.anchorIdentifier;
			outputPosition = UnityARMatrixOps.GetPosition(first.worldTransform);
			outputRotation = UnityARMatrixOps.GetRotation(first.worldTransform);
			return true;
		}

		hitResults = arSession.HitTest(viewPt, ARHitTestResultType.ARHitTestResultTypeFeaturePoint);
		if (hitResults.Count > 0)
		{
			foreach (var hitResult in hitResults)
			{
				if (hitResult.distance > 0.2f && hitResult.distance < 2)
				{
					outputPosition = UnityARMatrixOps.GetPosition(hitResult.worldTransform);
					outputRotation = UnityARMatrixOps.GetRotation(hitResult.worldTransform);
					return true;
				}
			}
		}

		outputPosition = Vector3.zero;
		outputRotation = Quaternion.identity;
		return false;


	}


	/// <summary>
	/// Rays with direction y above -0.03 are rejected because a near-level ray would meet the floor
	/// plane very far away or not at all. Raycast also fails when the plane is behind the ray.
	/// </summary>
	bool HitTestInfinitePlane (Vector3 viewportPos, Vector3 currentPos, out Vector3 outputPos)
	{
		outputPos = Vector3.zero;

		Plane plane = new Plane(Vector3.up, currentPos);

		Ray ray = arCamera.ViewportPointToRay(viewportPos);

		// if pointing horizontally dont even try it
		if (ray.direction.y > -0.03f) {
			return false;
		}

		float dist;
		if (plane.Raycast(ray, out dist)) {
			outputPos = ray.GetPoint(dist);
			return true;
		}
		return false;
	}



	/*
	* SHOW/HIDE
	*/

	public void ShowPlane ()
	{
		isShowing = true;
		focusPlane.gameObject.SetActive(true);
		if (previewCube != null) {
			previewCube.gameObject.SetActive(true);
		}
		if (dashedCube != null) {
			dashedCube.gameObject.SetActive(true);
		}

		// revert back to floor
		targetModeVal = 0;
		UpdateFocusPlane();
		GotoModeVal(isMidairHit);
	}

	public void HidePlane ()
	{
		isShowing = false;
		focusPlane.gameObject.SetActive(false);
		if (previewCube != null) {
			previewCube.gameObject.SetActive(false);
		}
		if (dashedCube != null) {
			dashedCube.gameObject.SetActive(false);
		}
	}


	/* 
	* PLANE ANCHORING
	*/

	private Dictionary<string, GameObject> planeLookup = new Dictionary<string, GameObject>();
	/// <summary>
	/// Subscriptions are paired with OnDisable so a disabled finder receives no anchor events.
	/// </summary>
	void OnEnable()
	{
		UnityARSessionNativeInterface.ARAnchorAddedEvent += OnAnchorAdded;
		UnityARSessionNativeInterface.ARAnchorUpdatedEvent += OnAnchorUpdated;
	}

	void OnDisable()
	{
		UnityARSessionNativeInterface.ARAnchorAddedEvent -= OnAnchorAdded;
		UnityARSessionNativeInterface.ARAnchorUpdatedEvent -= OnAnchorUpdated;
	}

	void OnAnchorAdded (ARPlaneAnchor anchorData)
	{
		CreatePlaneAnchorObj(anchorData);
		TryAnchorToPlane(anchorData);
	}

	/// <summary>
	/// The object is created on demand so the dictionary lookup below cannot miss.
	/// </summary>
	void OnAnchorUpdated (ARPlaneAnchor anchorData)
	{
		// can this run without update?
		if (!planeLookup.ContainsKey(anchorData.identifier)) {
			CreatePlaneAnchorObj(anchorData);
		}
		var planeObj = planeLookup[anchorData.identifier];
		UnityARUtility.UpdatePlaneWithAnchorTransform(planeObj, anchorData);

		TryAnchorToPlane(anchorData);
	}

	void CreatePlaneAnchorObj (ARPlaneAnchor anchorData)
	{
		var planeObj = new GameObject();
		UnityARUtility.UpdatePlaneWithAnchorTransform(planeObj, anchorData);

		planeLookup[anchorData.identifier] = planeObj;
	}

	/// <summary>
	/// Snapping is skipped once the controller has a target or a midair target.
	/// </summary>
	void TryAnchorToPlane (ARPlaneAnchor anchor)
	{
		// gotta unlock the airspace!
		// no midair targets if the target is attached to the floor
		if (controller.hasTarget || controller.midairTarget) return;

		var planeObj = planeLookup[anchor.identifier];
		var planeTransform = planeObj.transform;

		// The anchor center's z is negated before it is compared with positions in the plane
		// object's space.
		var pos = new Vector3(anchor.center.x, anchor.center.y, -anchor.center.z);

		// get target position in the plane space
		var localSpaceTargetPos = planeTransform.InverseTransformPoint(scaleLink.arTarget.position);
		var diff = localSpaceTargetPos - pos;

		// have the floor stick out 10% out of anchored's bounds for some leeway
		var leewayPerc = 0.1f;

		// The allowed area is half the extent plus 10% on each side, so an extent.x of 2 accepts
		// diff.x from -1.2 to 1.2.
		var xExtent = -anchor.extent.x * 0.5f - (anchor.extent.x * leewayPerc);
		var xExtent2 = anchor.extent.x * 0.5f + (anchor.extent.x * leewayPerc);

		var zExtent = -anchor.extent.z * 0.5f - (anchor.extent.z * leewayPerc);
		var zExtent2 = anchor.extent.z * 0.5f + (anchor.extent.z * leewayPerc);

		// don't snap to point if target is out of bounds
		if (diff.x < xExtent || diff.x > xExtent2 || diff.z < zExtent || diff.z > zExtent2) {
			return;
		}

		// The target is snapped only when it sits between 0.001 and 0.1 above or below the plane.
		// Smaller offsets are ignored so an already-snapped target is not re-tweened.
		float diffFromCenter = Mathf.Abs(diff.y);

		var maxDistFromCenter = 0.1f;

		// set floor to anchored position

		if (diffFromCenter < maxDistFromCenter && diffFromCenter > 0.001f) {

			// Existing tweens on the target are killed so the new one does not fight them.
			Go.killAllTweensWithTarget(scaleLink.arTarget);

			// ideally we'd set the rotation too, but just pos is fine for now
			var planePos = scaleLink.arTarget.position.SetY(planeTransform.TransformPoint(pos).y);

			// Duration grows with the offset: 0.05 units gives 2 seconds, and the 0.1 maximum
			// gives 4 seconds. Only y changes, so the target keeps its horizontal position.
			var time = diffFromCenter * 40;

			anchorTween = Go.to(scaleLink.arTarget, time, 
				Go.GetConfig
				.position(planePos)
				.setEaseType(GoEaseType.Linear)
			);

		}

	}

}
