using UnityEngine;

/// <summary>
/// Pans the game camera toward the middle of the trackable critters and tracker targets whenever
/// that point leaves the inner part of the screen, until the player takes the camera.
/// </summary>
public class CritterTracker : MonoBehaviour
{
	public float followSpeed = 1f;
	public float viewportInset = 0.25f;

	bool lockedOut;
	Vector3 lastCamPos;

	void Start () {
		GameController.instance.critterTracker = this;
	}

	public void Disable () {
		lockedOut = true;
		if (GameController.instance.cameraButton != null) GameController.instance.cameraButton.Show();
	}

	public void ResetLockout () {
		lockedOut = false;
	}

	void Update () {
		GameController game = GameController.instance;
		CameraController cam = game.cameraController;
		// Waits while the player pans or the camera still glides (more than 0.01 a frame) from a key scroll.
		Vector3 camPos = cam.xform.position;
		bool gliding = (camPos - lastCamPos).sqrMagnitude > 0.0001f;
		lastCamPos = camPos;
		if (lockedOut || game.disableCritterTracker || !game.HasLevelStarted || cam.isPanning || gliding) return;

		Vector3 sum = Vector3.zero;
		int count = 0;
		for (int i = 0; i < ObjectRegistry.friendlyCritters.Count; i++) {
			WalkyDude critter = ObjectRegistry.friendlyCritters[i];
			if (!critter.canBeTracked || critter.isDead) continue;
			sum += critter.xform.position;
			count++;
		}
		for (int i = 0; i < ObjectRegistry.trackerTargets.Count; i++) {
			CritterTrackerTarget target = ObjectRegistry.trackerTargets[i];
			if (!target.ShouldTrack()) continue;
			sum += target.Position;
			count++;
		}
		if (count == 0) return;

		Vector3 center = sum / count;
		if (cam.IsPointOnscreen(center, viewportInset)) return;
		Vector2 offset = center - cam.xform.position;
		Vector2 shift = offset * Mathf.Clamp01(followSpeed * Time.deltaTime);
		cam.AddPanShift(shift);
		lastCamPos += (Vector3)shift;
	}
}
