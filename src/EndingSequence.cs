/*
 * Plays the final cutscene as a coroutine. It places the camera and ship at their start marks,
 * then waits out any transition card. It then tweens both to their end marks, shows the death ray
 * for rayDuration seconds and fades through a transition card into the credits. Each move keeps
 * the moved object's own z.
 */
using System.Collections;
using UnityEngine;

// The end-of-game shot on the level map: the mothership moves in, fires the death ray, then the end credits load.
public class EndingSequence : MonoBehaviour {
	public LevelSelectMothership mothershipController;
	public Transform cameraStart;
	public Transform cameraEnd;
	public Transform shipStart;
	public Transform shipEnd;
	public TweenSettings cameraTween;
	public TweenSettings shipTween;
	public GameObject deathRay;
	public float rayDuration = 3f;

	public IEnumerator RunSequence () {
		LevelSelectController.instance.disableAutoZ = true;
		Transform camera = LevelSelectController.instance.cameraController.xform;
		Transform ship = mothershipController.transform;
		deathRay.SetActive(false);
		// Both objects are placed before the wait, so they already stand at their start marks when
		// the card clears.
		MoveCamera(cameraStart.position);
		MoveObjectXY(ship, shipStart.position);

		while(TransitionCard.isRunning)
			yield return null;

		AudioLibrary.sfx(AudioLibrary.instance.finaleFirst);
		ship.TweenPosition(GetXYPos(ship, shipEnd.position), shipTween);
		camera.TweenPosition(GetXYPos(camera, cameraEnd.position), cameraTween);
		// Waits for whichever of the two tweens takes longer before the ray fires.
		yield return new WaitForSeconds(Mathf.Max(shipTween.WaitTime, cameraTween.WaitTime));

		AudioLibrary.sfx(AudioLibrary.instance.finaleSecond);
		deathRay.SetActive(true);
		yield return new WaitForSeconds(rayDuration);

		AudioLibrary.sfx(AudioLibrary.instance.finaleThird);
		TransitionCard.Basic(delegate { CreditsController.Load(true); });
	}

	public void MoveCamera (Vector3 position) {
		MoveObjectXY(LevelSelectController.instance.cameraController.xform, position);
	}

	public void MoveObjectXY (Transform xform, Vector3 position) {
		xform.position = GetXYPos(xform, position);
	}

	public Vector3 GetXYPos (Transform xform, Vector3 position) {
		// Takes only x and y from the target and keeps the object's current z.
		return position.SetZ(xform.position.z);
	}
}
