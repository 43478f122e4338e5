/*
 * Moves a perspective camera from keyboard scrolling, pan shifts, throws and zoom. Update turns
 * input into a smoothed scroll and produces a displayed FoV from targetFoV. LateUpdate applies pan
 * or scroll, raises OnChangeStatus on movement transitions, unrolls the camera, slides it off
 * colliders and out of split regions, tilts it with motion and clamps it to boundsRect. targetFoV
 * may leave [minFoV, maxFoV]: Update shows a log-damped overshoot and OnStopZoom tweens it back.
 * External input code drives OnStartPan/OnEndPan, AddPanShift and the throw fields.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

public class CameraController : MonoBehaviour
{
	[NonSerialized]
	public Transform xform;
	
	public float edgeScrollSpeed = 1;
	public float speed;
	public float edgeScrollWidth = 1;
	public float edgeOutsidePadding = 100;
	public float smoothTime = 1;

	public bool inputEnabled = true;
	public bool mouseMustBeWithinBounds;
	public SuperSimpleTweenSettings reenableTween;
	public Vector2 velocity;
	private Vector2 targetEdgeScroll = new Vector2();
	public Vector2 panShift;
	
	
	public Camera cam;
	public bool constrainToLevelBounds = true;
	public bool isScrolling;
	public System.Action<bool> OnChangeStatus;
	public bool allowDragRotation = true;
	public Vector3 eulerScaler = new Vector2(30,30);
	public float eulerSmoothTime = .2f;
	public Shaker shaker;
	[NonSerialized]
	public bool hasBoundsConstraints;
	/// <summary>
	/// Used only after SetCameraBoundsRect sets hasBoundsConstraints.
	/// </summary>
	public Rect boundsRect;
	public CameraFoVHelper fovHelper;
	public bool queryBoundsSystem = true;
	
	/// <summary>
	/// Linecast hit buffer with room for two hits. Only the first entry is read.
	/// </summary>
	private RaycastHit2D[] results = new RaycastHit2D[2];
	
	[NonSerialized]
	public float defaultZ;
	private float _zOffset;
	
	public AnimationCurve zoomFalloff;
	public float panScaler = 3;

	public float zoomScaler = 1;
	public float scrollZoomScaler = 1;  

	public float minimumZoomDist = .4f;
	public bool manageFoV = true;

	public bool allowZoom = true;
	public float rotationResetSpeed = .9f;

	public float minFoV = 50;
	public float maxFoV = 80;
	public float FoVSmoothTime = .1f;
	public float FoVSmoothTimeElastic = .4f;
	public float FoVCorrectionScaler = 30;
	
	public float zoomFoV = 65;
	public float lastZoomTime = -1;
	
	
	private bool _movingAround;

	/// <summary>
	/// Multiplies scroll input each frame. Start and SetEnabled set it to 1, and SetEnabled(false)
	/// sets it to 0.
	/// </summary>
	public float EdgeScrollScaler { get; set; }
	
	/// <summary>
	/// Depth is defaultZ plus this offset. defaultZ is the z captured in Awake.
	/// </summary>
	public float ZOffset
	{
		get { return _zOffset; }
		set 
		{
			_zOffset = value;
			Vector3 newPos = xform.localPosition;
			newPos.z = defaultZ + _zOffset;
			xform.localPosition = newPos;
			
		}
	}
	
	private bool pastZoomBoundary;
	
	/// <summary>
	/// Ratio of the visible height at the current FoV to the height at a 65° FoV (half-angle
	/// 32.5°). The distance cancels out, so an FoV of 65 gives 1, and 80 gives tan 40° / tan 32.5°
	/// ≈ 0.839 / 0.637 ≈ 1.32.
	/// </summary>
	public float Scaler { 
		get { 
			float height1 = Mathf.Tan(cam.fieldOfView * Mathf.Deg2Rad * .5f) * -xform.position.z;
			float height2 = Mathf.Tan(32.5f * Mathf.Deg2Rad) * -xform.position.z;
			return height1 / height2;
		}
	}
	
	private void Awake()
	{
		// Starting the target at the current FoV keeps the first Update from jumping.
		targetFoV = cam.fieldOfView;
		xform = transform;
		defaultZ = xform.position.z;
	}

	private void OnDestroy()
	{
		OnChangeStatus = null;
	}

	void Start()
	{
		cam.transparencySortMode = TransparencySortMode.Orthographic;
		PhysicsStartup();
		EdgeScrollScaler = 1;
		if(Application.isEditor)
		{
			edgeOutsidePadding = 0;
			mouseMustBeWithinBounds = true;
		}

		// Seeding this makes the first tilt difference zero.
		lastWorldPos = transform.position;
	}
	
	public void OnTeleport()
	{
	}
	
	public void SetEnabled(bool val)
	{
		if(!val)
		{
			// Zeroing the scaler stops new input, but targetEdgeScroll still eases to zero through
			// SmoothDamp.
			EdgeScrollScaler = 0;
			isScrolling = false;
		}
		else
		{
			EdgeScrollScaler = 1;
		}

	}
	
	private void OnEnable()
	{
		lastWorldPos = transform.position;
		PhysicsStartup();
	}

	public void AddPanShift(Vector2 shift)
	{
		// Shifts collect here and are applied and cleared in the next LateUpdate.
		if(!enabled)
		{
			return;
		}
		panShift += shift;
	}

	public void FreezeAndGoto(Vector3 point, float duration)
	{
		GameController.instance.StartCoroutine(FreezeGotoSequence(point, duration));
	}
	
	IEnumerator FreezeGotoSequence(Vector3 point, float duration)
	{
		SlowdownUtil.TweenTimeScale(0, 0, GoEaseType.ExpoIn);
		
		Goto(point, duration);
		
		// Real time is used because scaled time is being tweened to zero. The wait ends early if
		// the game pauses, and time scale is then left to the pause logic.
		float t = Time.realtimeSinceStartup;
		
		while(Time.realtimeSinceStartup - t < duration + .3f && !GameController.instance.isPaused)
		{
			yield return null;
		}
		
		if(!GameController.instance.isPaused)
		SlowdownUtil.TweenTimeScale(1, 0, GoEaseType.ExpoIn);
	}
	
	public AbstractGoTween Goto(Vector3 point, float duration)
	{
		// Keeps the current z so only x and y move. The unscaled update lets the tween run while
		// time is frozen.
		GoTweenConfig config = new GoTweenConfig()
			.position(point.SetZ(transform.position.z))
			.setEaseType(GoEaseType.Linear)
			.setUpdateType(GoUpdateType.Unscaled);
		
		return Go.to(cam.transform, duration, config);
	}
	
	public bool IsPointOnscreen(Vector3 worldPos, float viewportInset = 0)
	{
		Vector3 point = cam.WorldToViewportPoint(worldPos);
		if(ARController.IsARMode)
		{
			point = GameController.instance.arController.WorldCamera.WorldToViewportPoint(worldPos);
		}
		// viewportInset shrinks the accepted range on every side; for example, 0.1 accepts 0.1 to
		// 0.9.
		bool retVal = point.x >= viewportInset
			&& point.x <= (1f - viewportInset)
			&& point.y >= viewportInset
			&& point.y <= (1f - viewportInset);
		return retVal;
	}
	
	void Update()
	{
		if(inputEnabled)
		{
			Vector2 scrollAmount = new Vector2();
			// Keyboard input is read first, then edge scrolling, which returns the value
			// unchanged.
			scrollAmount = UpdateKeyboardScrolling(scrollAmount); 
			scrollAmount = UpdateEdgeScrolling(scrollAmount);
			
			scrollAmount.x *= EdgeScrollScaler;
			scrollAmount.y *= EdgeScrollScaler;
			
			velocity.x = MathUtil.FixVelo(velocity.x);
			velocity.y = MathUtil.FixVelo(velocity.y);
			
			// targetEdgeScroll eases toward the -1..1 input, and LateUpdate scales it by
			// edgeScrollSpeed.
			targetEdgeScroll.x = Mathf.SmoothDamp(targetEdgeScroll.x, scrollAmount.x, ref velocity.x, smoothTime);
			targetEdgeScroll.y = Mathf.SmoothDamp(targetEdgeScroll.y, scrollAmount.y, ref velocity.y, smoothTime);
			
			if(allowZoom)
			UpdateScrollZoom();

			UpdatePanThrow();
		}

		if(manageFoV)
		{
			float cFoV = cam.fieldOfView;
			
			float smoothTime = FoVSmoothTime;
			// Overshoot is compressed logarithmically. For example, targetFoV 88 with maxFoV 80
			// gives p = 8 and log base 1.5 of 9 ≈ 5.42, so FoV 85.4.
			if(targetFoV > maxFoV)
			{
				float p = targetFoV - maxFoV;
				cFoV = maxFoV + Mathf.Log(p + 1, 1.5f);
			}
            else if(targetFoV < minFoV)
            {
				float p = Mathf.Abs(minFoV - targetFoV);
				cFoV = minFoV - Mathf.Log(p + 1, 1.5f);
            }
            else
            {
                cFoV = targetFoV;
            }
		
			cam.fieldOfView = cFoV;
		}
	}

	public bool IsMovingAround => _movingAround || isPanning;

	Vector2 UpdateEdgeScrolling(Vector2 scrollAmount)
	{
		return scrollAmount;
	}
	
	/// <summary>
	/// Later checks win, so holding left and right scrolls right, and holding up and down scrolls
	/// down.
	/// </summary>
	Vector2 UpdateKeyboardScrolling(Vector2 scrollAmount)
	{
		if(Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.A))
		{
			scrollAmount.x = -1;
		}
		if(Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.D))
		{
			scrollAmount.x = 1;
		}
		
		if(Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.W))
		{
			scrollAmount.y = 1;
		}
		if(Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.S))
		{
			scrollAmount.y = -1;
		}
		return scrollAmount;
	}

	/// <summary>
	/// Keeps the world point under screenPoint fixed. It samples that point at distance -z before
	/// and after the FoV change and moves the camera by the difference. Out-of-range targets only
	/// change targetFoV.
	/// </summary>
	public void ZoomToTarget(float deltaZoom, Vector2 screenPoint)
	{
		if(!enabled)
		{
			return;
		}

		//focus clicks by shifting the camera position
		Vector3 initPos = cam.ScreenToWorldPoint(
			new Vector3(screenPoint.x, screenPoint.y, -xform.position.z));

		targetFoV += deltaZoom;

		if(targetFoV >= minFoV && targetFoV <= maxFoV)
		{
			cam.fieldOfView = targetFoV;
		
			Vector3 lastWorld = cam.ScreenToWorldPoint(
				new Vector3(screenPoint.x, screenPoint.y, -xform.position.z));
		
			Vector3 d = lastWorld - initPos;
			xform.position -= d;
		}
	}
	
	private void UpdateScrollZoom()
	{
        float scroll = Input.mouseScrollDelta.y;
		
        if(scroll != 0)
        {
			OnStartZoom();

			targetFoV += scroll * scrollZoomScaler;
			// Scroll zoom is clamped, so the following OnStopZoom finds nothing to tween back.
			targetFoV = Mathf.Clamp(targetFoV, minFoV, maxFoV);
			


			lastZoomTime = Time.time;
			OnStopZoom();
			
			if(GameController.instance != null && GameController.instance.critterTracker != null)
			{
				GameController.instance.critterTracker.Disable();
			}
        }
	}

	/// <summary>
	/// Fires one light impact when FoV first leaves [minFoV, maxFoV]. pastZoomBoundary blocks
	/// repeats until FoV comes back inside.
	/// </summary>
	void CheckHaptics()
	{
		float val = cam.fieldOfView;
		if(val < minFoV)
		{
			if(!pastZoomBoundary)
			{
				Haptics.Impact(TapticPlugin.ImpactFeedback.Light);
			}			
			pastZoomBoundary = true;
		}
		else if(val > maxFoV)
		{
			if(!pastZoomBoundary)
			{
				Haptics.Impact(TapticPlugin.ImpactFeedback.Light);
			}
			pastZoomBoundary = true;			
		}
		else{
			pastZoomBoundary = false;
		}
	}
	
	Vector3 lastWorldPos;
	Vector3 eulerAngles;
	Vector3 eulerVelos;
	
	void LateUpdate()
	{
		if(GameModel.instance.EnableHaptics)
		{
			CheckHaptics();			
		}

		// A pan shift takes precedence over scrolling, and in that frame isScrolling keeps its
		// previous value.
		if(panShift.sqrMagnitude > 0)
		{
			xform.Translate(panShift, Space.World);
			panShift = Vector2.zero;
		}
		else if(targetEdgeScroll.sqrMagnitude > 0)
		{
			isScrolling = true;
			// Translate defaults to self space, so scrolling follows the camera's current tilt.
			xform.Translate(targetEdgeScroll * edgeScrollSpeed);
		}
		else
		{
			isScrolling = false;
		}
		
		// OnChangeStatus fires only on transitions, not every frame.
		if(isPanning || isScrolling)
		{
			if(!_movingAround)
			{
				_movingAround = true;
				if(OnChangeStatus != null)
				{
					OnChangeStatus(true);
				}
			}
		}
		else if(_movingAround)
		{
			_movingAround = false;
			if(OnChangeStatus != null)
			{
				OnChangeStatus(false);
			}
		}
		
		// Removes a fraction of the roll each frame, so a speed of 0.9 cancels 90% of the angle
		// per frame.
		if(!isPanning && rotationResetSpeed >= 0)
		{
			float angle = cam.transform.right.VectorToRad() * Mathf.Rad2Deg;
			cam.transform.Rotate(Vector3.forward, angle * -rotationResetSpeed);
		}

		BoundsSpring();
		
		if(allowDragRotation)
		{
			// Pitch follows vertical motion and yaw and roll follow horizontal motion. eulerScaler
			// defaults from a Vector2, so its z and thus roll start at 0.
			Vector2 diff = xform.position - lastWorldPos;
			Vector3 eu = new Vector3(
				diff.y * eulerScaler.y, 
				diff.x * eulerScaler.x, 
				diff.x * eulerScaler.z);
			
			eulerVelos = MathUtil.FixVelo(eulerVelos);
			eulerAngles = Vector3.SmoothDamp(eulerAngles, eu, ref eulerVelos, eulerSmoothTime);
			
			xform.localRotation = Quaternion.Euler(eulerAngles);
		}
		
		if(constrainToLevelBounds)
		{
			ConstrainCamBounds();
		}
		
		// Recorded after every correction, so next frame's tilt uses the final movement.
		lastWorldPos = xform.position;
	}
	
	Vector3 lastGoodLoc;
	Vector3 lastGoodUnsplitLoc;
	
	public LayerMask layerMask;
	
	private void PhysicsStartup()
	{
		lastGoodLoc = xform.position;
	}
	
	/// <summary>
	/// Linecasts from the last good position. On a hit, the camera slides along the surface
	/// tangent. If the slide also hits, it stops 0.01 short of that hit. Positions inside a split
	/// region then snap back to the split position of the last unsplit location.
	/// </summary>
	private void BoundsSpring()
	{
		Vector3 camWorldPos = xform.position;
		Vector2 diff = camWorldPos - lastGoodLoc;
		if(!CheckLine(lastGoodLoc, camWorldPos, Color.red))
		{			
			RaycastHit2D hit = results[0];
			Vector2 norm = hit.normal;
			Vector2 perp = new Vector2(-norm.y, norm.x);
			
			// Example: normal (1,0) gives perp (0,1), so movement (2,3) becomes (0,3) and the
			// motion into the wall is dropped.
			Vector3 v = Vector3.Project(diff, new Vector3(perp.x, perp.y, 0));
			Debug.DrawLine(v, v + v, Color.green);
			
			camWorldPos.x = lastGoodLoc.x + v.x;
			camWorldPos.y = lastGoodLoc.y + v.y;
			
			if(!CheckLine(lastGoodLoc, camWorldPos, Color.green))
			{
				hit = results[0];
				Vector2 p = hit.point + (Vector2)v.normalized * -.01f;
				
				camWorldPos.x = p.x;
				camWorldPos.y = p.y;
			}
			
			xform.position = camWorldPos;
		}

		if(queryBoundsSystem && GameController.instance.boundsQuerySystem.QuerySplitPoint(xform.position))
		{
			xform.position = GameController.instance.splitManager.GetSplitPosition(lastGoodUnsplitLoc);
		}
		
		camWorldPos = xform.position;
		
		// lastGoodLoc updates every frame, but lastGoodUnsplitLoc updates only while outside a
		// split region.
		lastGoodLoc = camWorldPos;

		if(queryBoundsSystem && !GameController.instance.boundsQuerySystem.QuerySplitPoint(camWorldPos))
		{
			lastGoodUnsplitLoc = GameController.instance.splitManager.GetUnsplitPosition(camWorldPos);
		}
	}
	
	/// <summary>
	/// Returns true when nothing on layerMask lies between the points. Hits are left in results.
	/// </summary>
	bool CheckLine(Vector2 startPos, Vector2 endPos, Color color)
	{
		Debug.DrawLine(startPos, endPos, color);
		
		int hits = Physics2D.LinecastNonAlloc(startPos, endPos, results, (int)layerMask);
		if(hits > 0)
		{			
			return false;
		}
		return true;
	}

	public float TargetFoV
	{
		get { return targetFoV; }
		set { targetFoV = value; }
	}
	
	[NonSerialized]
	public float targetFoV;
	public ShiftInputManager splitInput;
	
	private float fovVelo;
	
	public bool isPanning;
	public bool allowRotation;
	public bool instantStick;

	[Header("Single Touch Pan")]

	public SimpleTweenSettings zoomStartTween;
	public SimpleTweenSettings zoomEndTween;
	public SuperSimpleTweenSettings fovResetTween;

	GoTween fovTween;
	
	public bool isZooming;

	public void OnStartPan()
	{
		isPanning = true;
		OnStartZoom();
		
		if(splitInput != null)
			splitInput.OnStopShifting();
		
		ResetThrow();
	}
	
	public void UpdatePan()
	{
		
	}
	
	public void OnEndPan()
	{
		isPanning = false;
		
		OnStopZoom();
	}
	
	/// <summary>
	/// True within one second of the last OnStartZoom or scroll.
	/// </summary>
	public bool HasZoomedRecently => Time.time - lastZoomTime < 1;

	public void OnStartZoom()
	{
		isZooming = true;
		lastZoomTime = Time.time;

		// The reset tween is killed so it does not fight a new zoom.
		if(fovTween != null)
		{
			fovTween.destroy();
			fovTween = null;
		}
	}
	
	public void OnStopZoom()
	{
		isZooming = false;

		if(targetFoV > maxFoV)
		{
			// The tween targets the TargetFoV property by name, so renaming that property breaks
			// the reset.
			fovTween = Go.to(this, fovResetTween.duration, fovResetTween.Config.floatProp("TargetFoV", maxFoV));
		}
		else if(targetFoV < minFoV)
		{
			fovTween = Go.to(this, fovResetTween.duration, fovResetTween.Config.floatProp("TargetFoV", minFoV));
		}
	}
	
	public Vector2 throwVelocity = Vector3.zero;
	public float throwRotation;

	public float throwVelocityDecay = .9f;
	
	/// <summary>
	/// Each Update adds throwVelocity to panShift and decays it geometrically. With decay 0.9 it
	/// halves in about seven frames (0.9^7 ≈ 0.48) and snaps to zero below magnitude 0.01.
	/// </summary>
	public void UpdatePanThrow()
	{
		if(throwVelocity.sqrMagnitude > 0)
		{
			panShift += throwVelocity;
			
			throwVelocity *= throwVelocityDecay;
			
			if(throwVelocity.sqrMagnitude < .0001f)
			{
				throwVelocity = Vector3.zero;
			}
		}
		
		// Throw rotation is zeroed immediately whenever rotation is disallowed.
		if(allowRotation && Mathf.Abs(throwRotation) > 0)
		{
			cam.transform.Rotate(Vector3.forward, throwRotation);
			
			throwRotation *= throwVelocityDecay;
			
			if(Mathf.Abs(throwRotation) < .001f)
			{
				throwRotation = 0;
			}
		}
		else 
		{
			throwRotation = 0;
		}
	}
	
	public void ResetThrow()
	{
		throwRotation = 0;
		throwVelocity = Vector3.zero;
	}

	public void SetCameraBoundsRect(Rect rect)
	{
		boundsRect = rect;
		hasBoundsConstraints = true;

		if(xform == null)
		{
			xform = transform;
		}

		// amount of vertical space we need to see. Theoretically, if FoV is
		// the angle of the truncated cone at the origin this can be the diagnoal
		// if we don't care about not seeing part of the rect
		float aspect = cam.aspect;
		
		// The needed height is the larger of the rect height and its width over aspect. For
		// example, a 30 by 10 rect at aspect 2 needs 15.
		float viewHeightInMeters = Mathf.Max(rect.size.y, rect.size.x / aspect);
		
		// This is the z distance we need to be at to be able to see whole height
		float distanceToEncompassHeight = -transform.position.z;
		
		// now work out the FoV that we need to see that whole height
		float fov = Mathf.Atan(viewHeightInMeters / (2.0f * distanceToEncompassHeight)) * Mathf.Rad2Deg * 2.0f;
	}
	
	public Rect ScreenRect
	{
		get {
			// z is the view depth of the world z = 0 plane, so the rect is measured on that plane.
			float z = cam.WorldToViewportPoint(cam.transform.position.SetZ(0)).z;
			Vector3 bl = cam.ViewportToWorldPoint(new Vector3(0, 0, z));
			Vector3 tr = cam.ViewportToWorldPoint(new Vector3(1, 1, z));

			Rect r = Rect.MinMaxRect(bl.x, bl.y, tr.x, tr.y);
			return r;	
		}
	}
	
	public SmoothDampSettings smoothDampEdgeX = new SmoothDampSettings(.2f);
	public SmoothDampSettings smoothDampEdgeY = new SmoothDampSettings(.2f);
	
	/// <summary>
	/// Handles each axis separately. When both edges stick out, the view centers on the bounds;
	/// when one edge sticks out, it sits against the matching bound; otherwise that world
	/// coordinate snaps to the view center. A changed center is approached with SmoothDamp.
	/// Example: bounds x 0..20 and a view spanning 15..23 give center 16.
	/// </summary>
	private void ConstrainCamBounds()
	{
		if(!hasBoundsConstraints)
		{
			return;
		}
		Rect screenRect = ScreenRect;
		Vector2 nCenter = screenRect.center;

		bool outLeft = screenRect.xMin < boundsRect.xMin;
		bool outRight = screenRect.xMax > boundsRect.xMax;
		
		if(outRight && outLeft)
		{
			nCenter.x = boundsRect.center.x;
		}
		else if(outRight)
		{
			nCenter.x = boundsRect.xMax - (screenRect.size.x * .5f);
		}
		else if(outLeft)
		{
			nCenter.x = boundsRect.xMin + (screenRect.size.x * .5f);
		}
		else
		{
			xform.SetWorldX(nCenter.x);
		}

		
		bool outBottom = screenRect.yMin < boundsRect.yMin;
		bool outTop = screenRect.yMax > boundsRect.yMax;
		
		if(outTop && outBottom)
		{
			nCenter.y = boundsRect.center.y;
		}
		else if(outTop)
		{
			nCenter.y = boundsRect.yMax - (screenRect.size.y * .5f);
		}
		else if(outBottom)
		{
			nCenter.y = boundsRect.yMin + (screenRect.size.y * .5f);
		}
		else
		{
			xform.SetWorldY(nCenter.y);
		}

		Vector3 oldPos = xform.position;
		Vector3 diff = (Vector3)nCenter - oldPos;
		
		
		if(nCenter != screenRect.center)
		{
			xform.SetWorldXY(
				smoothDampEdgeX.GetValue(oldPos.x, oldPos.x + diff.x),
				smoothDampEdgeY.GetValue(oldPos.y, oldPos.y + diff.y));
		}
		else 
		{
			xform.SetWorldXY(nCenter.x, nCenter.y);
		}
	}
	
	[Tooltip("Delta scaler for how much to push the camera back if it hits the edge of the screen bounds rect.")]
	public float edgeConstraintSpeed = .1f;

	/// <summary>
	/// Clamps pos so a screen-sized rect around it stays inside the bounds. An axis is skipped when
	/// the view is not narrower than the bounds. Example: bounds x 0..20, width 8 and pos.x 18 give
	/// 16.
	/// </summary>
	public Vector3 ConstrainPoint(Vector3 pos, Rect screenRect)
	{
		if(!hasBoundsConstraints)
		{
			return pos;
		}
		float hw = screenRect.width * .5f;
		float hh = screenRect.height * .5f;
		
		if(screenRect.width < boundsRect.width)
		{
			if(pos.x - hw < boundsRect.x)
			{
				pos.x = boundsRect.x + hw;							
			}
			else if(pos.x + hw > boundsRect.xMax)
			{
				pos.x = boundsRect.xMax - hw;
			}
		}
		
		if(screenRect.height < boundsRect.height)
		{
			if(pos.y - hh  < boundsRect.y)
			{
				pos.y = boundsRect.y + hh;
			}
			else if(pos.y + hh > boundsRect.yMax)
			{
				pos.y = boundsRect.yMax - hh;
			}
		}
		
		return pos;
	}
}
