/*
 * At Start, even in edit mode, parents the object under the given camera or the GameController's
 * camera, optionally zeroing local x and y while keeping z.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AnchorIntoMainCamera : MonoBehaviour {

	public Camera mainCamera;

	public bool zeroXYPosition = true;

	void Start () {
		if (mainCamera == null && GameController.instance != null) {
			mainCamera = GameController.instance.gameCamera;
		}
		if (mainCamera != null) {
			transform.parent = mainCamera.transform;
			if (zeroXYPosition) {
				transform.localPosition = transform.localPosition.SetX(0).SetY(0);
			}
		}
	}

}
