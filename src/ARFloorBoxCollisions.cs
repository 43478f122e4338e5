/*
 * Plays a floor-hit sound and haptic pulse when this body strikes an object tagged as the AR floor
 * plane, choosing one of three strengths from the collision's relative speed.
 */
using UnityEngine;

public class ARFloorBoxCollisions : MonoBehaviour {

	float lastHitTime = -1;

	void OnCollisionEnter (Collision c) {
		if (c.transform.CompareTag (Tags.AR_FLOOR_PLANE)) {
			Debug.Log("COLLIDED WITH FLOOR. " + c.impulse + " " + c.relativeVelocity);
			// Hits less than 0.05 s after the last accepted one are ignored, so contacts reported
			// in quick succession sound only once.
			if (Time.time - lastHitTime < 0.05f) {
				return;
			}
			lastHitTime = Time.time;
			var relVelMag = c.relativeVelocity.magnitude;
			// Pitch falls between 0.2 and 1.0.
			var pitch = 0.2f + Random.value * 0.8f;
			// Relative speed above 4 plays clip 0 with heavy haptics, above 0.5 clip 1 with
			// medium, above 0.05 clip 2 with light; a speed of 2 takes the medium branch, and 0.05
			// or less plays nothing, though lastHitTime was already updated.
			if (relVelMag > 4) {
				AudioLibrary.sfxPoint(AudioLibrary.instance.ARboxHit[0], GameController.instance.arController.scaleLink.worldCamera.transform, pitch);
				Haptics.Impact(TapticPlugin.ImpactFeedback.Heavy);

			} else if (relVelMag > 0.5f) {
				AudioLibrary.sfxPoint(AudioLibrary.instance.ARboxHit[1], GameController.instance.arController.scaleLink.worldCamera.transform, pitch);
				Haptics.Impact(TapticPlugin.ImpactFeedback.Medium);

			} else if (relVelMag > 0.05f) {
				AudioLibrary.sfxPoint(AudioLibrary.instance.ARboxHit[2], GameController.instance.arController.scaleLink.worldCamera.transform, pitch);
				Haptics.Impact(TapticPlugin.ImpactFeedback.Light);
			}
		}
	}
}
