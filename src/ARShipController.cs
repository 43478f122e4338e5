/*
 * Scripts the spaceship's AR arrival and departure as coroutines driven by Go tweens. Each
 * sequence adds a FollowTarget that chases a temporary ShipMoveTarget object, then tweens that
 * object, so the ship trails it at a tweened speed. moveXform and movementTarget hold the newest
 * such object and are destroyed at the end of each sequence. Every frame, Update also turns a
 * rotation target toward a look-at target while rotationEnabled is set, and moves the ship's spine
 * object onto the portal-outside layer while the portal manager reports the camera behind the box.
 */
using UnityEngine;
using System.Collections;

public class ARShipController : MonoBehaviour {

	public Spaceship ship;

	private GameObject spineGameObj;

	/// <summary>
	/// Set together by SetupRotation and read in Update; rotationEnabled must be cleared before
	/// either transform is destroyed.
	/// </summary>
	bool rotationEnabled = false;
	Transform rotationTarget;
	Transform rotationLookAtTarget;
	GameObject movementTarget;
	Transform moveXform;

	public SuperSimpleTweenSettings ARfollowSpeedTween;
	// flyin
	public SuperSimpleTweenSettings ARflyInTween;
	// approach tween
	public SuperSimpleTweenSettings ARapproachTween;
	public Transform ARboxTarget;
	public float ARapproachSettleTime;
	public SuperSimpleTweenSettings ARshipAppearTween;

	[Header("TAKEOFF")]
	public Transform takeoffTarget;
	public float takeoffDelay;
	public SuperSimpleTweenSettings takeoffStartTween;
	public SuperSimpleTweenSettings takeoffTween;
	public SuperSimpleTweenSettings takeoffShrinkTween;
	public SuperSimpleTweenSettings takeoffSpeedupTween;
	public float takeoffShrinkDelay;
	/// <summary>
	/// Go tweens this through the RotationBlend property by its string name, so renaming the
	/// property breaks the tween.
	/// </summary>
	private float rotationBlend = 1;
	public SmoothDampSettings rotationSmoothing = new SmoothDampSettings(0.5f);
	public float rotationSpeed = 1;

	[Header("LANDING")]
	public bool ARneedsAutoFlyin = true;
	public float ARfollowSpeed = 1;
	public float ARfollowSpeedStart = 1;

	// throttles:
	public float takeoffSpeed = 1;
	public float takeoffEndSpeed = 0.1f;

	void Awake() {
		// Falls back to the first Spaceship in the scene; its spineAnim must exist, because its
		// GameObject is cached here for the layer switch.
		if (ship == null) {
			ship = Object.FindObjectOfType<Spaceship>();
		}
		spineGameObj = ship.spineAnim.gameObject;
	}

	void Update() {
		if (rotationEnabled) {
			Vector3 newRotation = rotationLookAtTarget.position - rotationTarget.position;
			// Yaw is taken from the horizontal offset only: a look-at target straight along +x
			// gives atan2 = 0, so z = -90.
			float z = -Mathf.Atan2(newRotation.z, newRotation.x) * Mathf.Rad2Deg;
			z -= 90;
			// Slerping by rotationSpeed * deltaTime eases toward the yaw instead of snapping to
			// it.
			rotationTarget.rotation = Quaternion.Slerp(rotationTarget.rotation, Quaternion.Euler(0, z, 0), rotationSpeed * Time.deltaTime);
		}


		// update layer for ship
		var layer = 0;
		if(GameController.instance.arController.portalManager.IsBehindBox) {
			layer = Layers.ARPORTALOUTSIDE_INT;
		} else {
			layer = Layers.DEFAULT_INT;
		}

		// The layer is written only when it differs from the current one.
		if (spineGameObj != null && spineGameObj.layer != layer) {
			spineGameObj.layer = layer;
		}
	}

	public float RotationBlend {
		get { return rotationBlend; }
		set { rotationBlend = value; }
	}

	void SetupRotation(Transform _from, Transform _to) {
		rotationTarget = _from;
		rotationLookAtTarget = _to;
		rotationEnabled = true;
	}

	/// <summary>
	/// Each call creates a new move target and overwrites movementTarget, placing it at the base
	/// transform so the follower starts without a jump.
	/// </summary>
	FollowTarget CreateFollowTarget(float speed, Transform baseTransform) {
		var ft = baseTransform.gameObject.AddComponent<FollowTarget>();
		
		movementTarget = new GameObject("ShipMoveTarget");
		moveXform = movementTarget.transform;
		moveXform.position = baseTransform.position;
		ft.SetTarget(moveXform);
		ft.speed = speed;
		ft.followZ = true;
		return ft;
	}

	/// <summary>
	/// The look-at turns the spine to face the world camera about the Y axis only.
	/// </summary>
	LookAtTarget CreateLookAt() {
		var lookAt = ship.spineAnim.gameObject.AddComponent<LookAtTarget>();
		lookAt.target = GameController.instance.arController.scaleLink.worldCamera.transform;
		lookAt.onlyYaxis = true;
		return lookAt;
	}

	// phase 1: fly towards the playing field
	public IEnumerator ARLandingFlyIn() {
		var xform = ship.xform;

		// follow target component, and target transform for it
		var ft = CreateFollowTarget(ARfollowSpeedStart, ship.xform);

		// lookat target
		var lat = CreateLookAt();

		// anim ship
		var oldScale = xform.localScale;
		// The ship grows from zero back to its original scale while its follow speed is tweened
		// from ARfollowSpeedStart to ARfollowSpeed.
		xform.localScale = Vector3.zero;
		xform.TweenLocalScaleVec(oldScale, ARshipAppearTween.duration, ARshipAppearTween.easeType, GoUpdateType.Update);
		Go.to(ft, ARfollowSpeedTween.duration, Go.GetConfig.floatProp("Speed", ARfollowSpeed).setEaseType(ARfollowSpeedTween.easeType));

		// move the target (updater will move the ship)
		moveXform.TweenPosition(ARboxTarget.position, ARflyInTween.duration, ARflyInTween.easeType);

		yield return new WaitForSeconds(ARflyInTween.duration);


		// we're in the box! so we should rotate the spaceship!
		// anim spine
		var eulers = ship.spineAnim.transform.eulerAngles;

		// flip the ship unless the camera is behind it inside the box.
		if (GameController.instance.arController.portalManager.IsInsideBox) {
			// Inside the box, a camera with a larger z than the ship counts as behind it; in every
			// other case the spine is spun 180 degrees.
			if (GameController.instance.arController.scaleLink.worldCamera.transform.position.z > xform.position.z) {
				Debug.Log("cam is behind ship, DO NOT flip it.");
			} else {
				eulers.y += 180;
			}
		} else {
			eulers.y += 180;
		}
		ship.spineAnim.transform.eulerAngles = eulers;

		// Tweening the local rotation back to identity then turns the flipped ship around
		// smoothly.
		ship.spineAnim.transform.TweenLocalRotation(Quaternion.identity, ARapproachTween.duration, ARapproachTween.easeType);
		// turn hand lookat off
		Object.Destroy(lat);

		moveXform.TweenPosition(ship.HoverPosition, ARapproachTween.duration, ARapproachTween.easeType);

		yield return new WaitForSeconds (ARapproachTween.duration); // wait for slowndown

		// Waits with no time limit until the ship is within 0.3 units of its hover position.
		while (Vector3.Distance (xform.position, ship.HoverPosition) > 0.3f) {
			yield return null;
		}

		// Removing the follower and move target stops the chase, and a short 0.1 s tween snaps the
		// ship onto the hover point.
		Object.Destroy(ft);
		Object.Destroy(movementTarget);
		// tighten up the hovering
		xform.TweenPosition(ship.HoverPosition, 0.1f, GoEaseType.SineInOut);

		yield return new WaitForSeconds (0.1f);

		// let main handle the hovering
	}



	/// <summary>
	/// Takes off after takeoffDelay: the container follows a move target to ARboxTarget while
	/// turning toward the camera, then flies to takeoffTarget while shrinking, speeding toward
	/// takeoffEndSpeed and fading audio.
	/// </summary>
	public IEnumerator ARFlyOffSequence (GameObject shipContainer) {

		yield return new WaitForSeconds(takeoffDelay);
		var ft = CreateFollowTarget(takeoffSpeed, shipContainer.transform);

		// 2. Rotate towards cam
		moveXform.TweenPosition(ARboxTarget.position, takeoffStartTween.duration, takeoffStartTween.easeType);
		SetupRotation(shipContainer.transform, GameController.instance.arController.scaleLink.worldCamera.transform);
		rotationBlend = 0;
		// RotationBlend rises linearly from 0 to 1 over the same duration as the first move.
		Go.to(this, takeoffStartTween.duration, Go.GetConfig.floatProp("RotationBlend", 1).setEaseType(GoEaseType.Linear ));

		yield return new WaitForSeconds(takeoffStartTween.duration);

		// 3. fly to target.
		moveXform.TweenPosition(takeoffTarget.position, takeoffTween.duration, takeoffTween.easeType);
		
		// The shrink begins takeoffShrinkDelay after the flight starts, and the audio fade uses
		// the same duration and delay.
		Go.to(shipContainer.transform, takeoffShrinkTween.duration, Go.GetConfig.scale(Vector3.zero, false).setDelay(takeoffShrinkDelay).setEaseType(takeoffShrinkTween.easeType));
		Go.to(ft, takeoffSpeedupTween.duration,  Go.GetConfig.floatProp("Speed", takeoffEndSpeed).setEaseType(takeoffSpeedupTween.easeType));

		ship.FadeoutAudio(takeoffShrinkTween.duration, takeoffShrinkDelay);

		yield return new WaitForSeconds(takeoffTween.duration);

		// Rotation is turned off before the container is destroyed, because Update would otherwise
		// read the destroyed rotationTarget.
		rotationEnabled = false;
		ship.OnTakeoffEnd();

		// Destroying the container also removes the FollowTarget added to it.
		Destroy(shipContainer);
		Destroy(movementTarget);
			

		yield return new WaitForSeconds(0.5f);

		// all done, killed the object.
	}

}
