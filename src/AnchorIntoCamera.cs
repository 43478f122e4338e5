/*
 * On Start, reparents this object under GameController's game camera and zeroes local X and Y,
 * keeping local Z. It logs an error if either is missing.
 */
using UnityEngine;

public class AnchorIntoCamera : MonoBehaviour {
	// Use this for initialization
	void Start () {
		if (GameController.instance == null) {
			Debug.LogError("GameController not found.", this);
			return;
		}

		if (GameController.instance.gameCamera == null) {
			Debug.LogError("AnchorIntoCamera couldn't find a camera to anchor into.", this);
			return;
		}
		transform.parent = GameController.instance.gameCamera.transform;
		transform.localPosition = transform.localPosition.SetX(0f).SetY(0f);
	}
}
