/*
 * Sizes a box rigidbody hung from two spring-joint anchors, drops it from one of two start poses,
 * and pushes it when a split event arrives or when it is poked. Each frame its velocity is passed
 * to the wind manager. The camera collider follows this component's enabled state, so Drop's
 * SetActive call switches it on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AirdropBoxSimulation : MonoBehaviour {

	public Rigidbody cube;
	public Transform startingBlock;
	public Transform startingBlockInside;
	public Collider cameraCollider;


	public Vector3 setupSize = new Vector3(1, 1, 1);

	public float ceilingHeight = 0.5f;
	public Rigidbody anchorOneCeiling;
	public SpringJoint anchorOneJoint;
	public Rigidbody anchorTwoCeiling;
	public SpringJoint anchorTwoJoint;

	public Vector3 initialDropVelocity;

	/// <summary>
	/// Awake runs before OnEnable, so if the component starts enabled, OnEnable turns the collider
	/// back on.
	/// </summary>
	void Awake () {
		cameraCollider.enabled = false;
		SetupSim (setupSize);
	}

	void OnEnable () {
		cameraCollider.enabled = true;
	}
	
	void OnDisable () {
		cameraCollider.enabled = false;
	}

	public float splitForceScaler = 0.5f;
	public float insideSplitForceScale = 0.01f;
	public float splitForceDistScaler = 30f;

	void Start () {
		// HandleSplit runs on every split performed after Start.
		GameController.instance.splitManager.OnPerformSplit += HandleSplit;
	}

	/// <summary>
	/// Pushes within the cube's right/up plane along the split normal, with a strength picked by
	/// where the camera is.
	/// </summary>
	void HandleSplit(SplitData obj) {
		Vector2 n = obj.UnflippedNormal;
		Vector3 splitPush = n.x*cube.transform.right + n.y*cube.transform.up;

		float splitScale = splitForceScaler;

		if (GameController.instance.arController.portalManager.IsInsideBox) {
			splitScale = insideSplitForceScale;
		}
		else {
			// from the camera/surface
			float dFromCameraToBox = Vector3.Distance(GameController.instance.arController.scaleLink.worldCamera.transform.position, GameController.instance.arController.scaleLink.worldTarget.position);
			// Strength grows with camera-to-target distance up to splitForceDistScaler: at 15 of
			// 30, t is 0.5, giving 0.01 + 0.5 × 0.49 = 0.255.
			splitScale = Mathf.Lerp(insideSplitForceScale, splitForceScaler, Mathf.Clamp01(dFromCameraToBox/splitForceDistScaler));
		}

		cube.AddForce(splitPush*splitScale, ForceMode.Impulse);
	}

	public float windApplyForce = 1f;
	void Update () {
		GameController.instance.windManager.ApplyWind(cube.velocity, windApplyForce, 5f);
	}

	/// <summary>
	/// Places the ceiling anchors at ±25% of the width and attaches the joints a quarter in from
	/// each side on the cube's top face, in cube-local units.
	/// </summary>
	public void SetupSim(Vector3 size) {
		setupSize = size;
		cube.transform.localScale = size;

		const float ratio = 0.25f;
		anchorOneCeiling.transform.SetLocalX(setupSize.x*-ratio);
		anchorTwoCeiling.transform.SetLocalX(setupSize.x*ratio);

		anchorOneJoint.anchor = new Vector3(-ratio, 0.5f, 0f);
		anchorTwoJoint.anchor = new Vector3(ratio, 0.5f, 0f);

		// The rope ends three quarters of the box height below the ceiling anchor: anchor y 2 and
		// height 1 give 2 − 1 + 0.25 = 1.25.
		float ropeLength = anchorOneCeiling.transform.localPosition.y - setupSize.y + 0.25f*setupSize.y;

		anchorOneJoint.maxDistance = ropeLength;
		anchorTwoJoint.maxDistance = ropeLength;
	}

	void OnDrawGizmos () {
		Debug.DrawLine(cube.transform.TransformPoint(anchorOneJoint.anchor), anchorOneCeiling.transform.position, Color.white);
		if (anchorTwoCeiling != null && anchorTwoJoint != null) {
			Debug.DrawLine(cube.transform.TransformPoint(anchorTwoJoint.anchor), anchorTwoCeiling.transform.position, Color.white);
		}
	}

	/// <summary>
	/// Activates and resizes the box, then starts it from the inside or outside block. It jitters
	/// the position by up to ±0.01 and each angle by up to ±5 degrees, then restarts the motion.
	/// </summary>
	public void Drop(Vector3 size, bool wasInside) {
		gameObject.SetActive(true);
		SetupSim(size);
		Transform start = wasInside ? startingBlockInside : startingBlock;

		const float pertur = 0.01f;
		const float angPertur = 5f;
		Vector3 startRandom = new Vector3(Random.Range(-pertur, pertur), Random.Range(-pertur, pertur), Random.Range(-pertur, pertur));
		Vector3 startAngleRandom = new Vector3(Random.Range(-angPertur, angPertur), Random.Range(-angPertur, angPertur), Random.Range(-angPertur, angPertur));
		
		cube.transform.position = start.position + startRandom;
		cube.transform.eulerAngles = start.rotation.eulerAngles + startAngleRandom;

		// Passes the new pose to the rigidbody as well as to the transform.
		cube.MovePosition(cube.transform.position);
		cube.MoveRotation(cube.transform.rotation);

		cube.velocity = initialDropVelocity;
		cube.angularVelocity = Vector3.zero;
	}

	[ContextMenu("Test Dropin (inside)")]
	void TestDrop () {
		StartCoroutine(TestSequence(true));
	}
	[ContextMenu("Test Dropin (outside)")]
	void TestDropOutside () {
		StartCoroutine(TestSequence(false));
	}
	[ContextMenu("Test Dropin (auto)")]
	void TestDropOutsideauto () {
		Vector3 difference = transform.position - GameController.instance.arController.scaleLink.arCamera.transform.position;
		Vector3 boundDims = cube.transform.localScale;
		Debug.Log (difference + " vs " + cube.transform.localScale);
		// Compares each axis offset against the full scale, not half of it, so the zone is twice
		// the box in every direction.
		bool wasInside = Mathf.Abs(difference.x) < boundDims.x &&
						Mathf.Abs(difference.y) < boundDims.y &&
						Mathf.Abs(difference.z) < boundDims.z;
		Debug.Log ("in drop zone? " + wasInside);
		StartCoroutine(TestSequence(wasInside));
	}

	IEnumerator TestSequence (bool wasInside) {
		// Waits one second before dropping at the current size.
		yield return new WaitForSeconds(1);
		Drop(setupSize, wasInside);
	}

	public float pokeForceMin = 0.3f;
	public float pokeForceMax = 1.5f;
	public float pokeShake = 1f;
	/// <summary>
	/// Plays a random impact tier, shakes the box and pushes it along the ray at the hit point.
	/// </summary>
	public void GetPoked(RaycastHit pokeInfo, Ray ray) {
		float forceMult = Random.Range(pokeForceMin, pokeForceMax);
		float soundVol = 0.3f + 0.7f*Random.value;
		if (Random.value < 0.1f) { // 10% rate
			AudioLibrary.sfxPoint(AudioLibrary.instance.ARboxHit[0], GameController.instance.arController.scaleLink.worldCamera.transform, soundVol);
			Haptics.Impact(TapticPlugin.ImpactFeedback.Heavy);
			// Heavy pokes give a multiplier of 1.2 to 6 with the default range.
			forceMult *= 4;
		}
		else if (Random.value < 0.4f) {
			AudioLibrary.sfxPoint(AudioLibrary.instance.ARboxHit[1], GameController.instance.arController.scaleLink.worldCamera.transform, soundVol);
			Haptics.Impact(TapticPlugin.ImpactFeedback.Medium);
			forceMult *= 1.3f;
		}
		else {
			AudioLibrary.sfxPoint(AudioLibrary.instance.ARboxHit[2], GameController.instance.arController.scaleLink.worldCamera.transform, soundVol);
			Haptics.Impact(TapticPlugin.ImpactFeedback.Light);
		}
		cube.AddTorque(new Vector3(Random.Range(-pokeShake, pokeShake), Random.Range(-pokeShake, pokeShake), Random.Range(-pokeShake, pokeShake)));
		cube.AddForceAtPosition(ray.direction.normalized*forceMult, pokeInfo.point, ForceMode.Impulse);
	}
}
