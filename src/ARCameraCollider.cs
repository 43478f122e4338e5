/*
 * Feeds each frame's camera displacement into a velocity tracker and, on collision, uses the
 * tracked value to pick a sound and haptic tier and to knock the hit rigidbody. Enter, stay and
 * exit all refresh lastHitTime, so effects only fire after a 0.2 second gap with no contact
 * events.
 */
using UnityEngine;

public class ARCameraCollider : MonoBehaviour {

	Vector3 lastPos;
	VelocityTracker veloTracker = VelocityTracker.Create(5);

	public bool floorSim;
	public float forceScaler = 1f;
	public float forceExponent = 1f;

	void Update () {
		Vector3 camPos = transform.position;
		// lastPos holds the previous frame's position, so each value added is one frame's
		// movement.
		veloTracker.AddValue(camPos - lastPos);
		lastPos = camPos;
	}

	float lastHitTime = -1;
	void OnCollisionEnter (Collision c)	{
		// Scaled by 100 to match the tier thresholds: a tracked magnitude of 0.015 gives 1.5,
		// which picks the medium tier.
		float impactForce = veloTracker.Get.magnitude * 100;

		if (c.rigidbody != null) {
			if (!floorSim) {
				c.rigidbody.AddTorque(new Vector3(Random.Range(-1f,1f), Random.Range(-1f,1f), Random.Range(-1f,1f)));
			}

			// Because stay and exit also reset lastHitTime, continuous contact never replays the
			// sound.
			if (Time.time - lastHitTime > 0.2f) {
				// play impact sound
				float thisSoundVol = 0.8f + Random.value*0.2f;
				if (impactForce > 2) {
					AudioLibrary.sfxPoint(AudioLibrary.instance.ARboxHit[0], GameController.instance.arController.scaleLink.worldCamera.transform, thisSoundVol);
					Haptics.Impact(TapticPlugin.ImpactFeedback.Heavy);
				}
				else if (impactForce > 1) {
					AudioLibrary.sfxPoint(AudioLibrary.instance.ARboxHit[1], GameController.instance.arController.scaleLink.worldCamera.transform, thisSoundVol);
					Haptics.Impact(TapticPlugin.ImpactFeedback.Medium);
				}
				else if (impactForce > 0.05f) {
					AudioLibrary.sfxPoint(AudioLibrary.instance.ARboxHit[2], GameController.instance.arController.scaleLink.worldCamera.transform, thisSoundVol);
					Haptics.Impact(TapticPlugin.ImpactFeedback.Light);
				}

				// BOX AND CAMERA COLLISION
				ContactPoint[] contacts = c.contacts;
				// floorSim suppresses both torque and push but still plays sounds and haptics.
				if (contacts.Length > 0 && !floorSim) {
					Vector3 forceAdd = veloTracker.Get*forceScaler;
					// Keeps the direction and raises the length to forceExponent: a length of 2
					// with exponent 2 becomes 4.
					forceAdd = forceAdd.normalized * Mathf.Pow(forceAdd.magnitude, forceExponent);
					c.rigidbody.AddForceAtPosition(forceAdd, c.contacts[0].point, ForceMode.Impulse);
				}
			}
		}
		lastHitTime = Time.time;
	}

	void OnCollisionStay (Collision c) {
		lastHitTime = Time.time;
	}

	void OnCollisionExit (Collision c) {
		lastHitTime = Time.time;
	}
}
