/*
 * Each LateUpdate, maps the AR camera's offset from an AR target onto a world camera, multiplying
 * that offset by scale and copying its rotation and projection.
 */
using UnityEngine;

public class CameraScaleLink : MonoBehaviour {

	public Camera arCamera;
	public Transform arTarget;
	public Transform worldCameraContainer;
	public Transform worldCameraContainer2;
	public Camera worldCamera;
	public Transform worldTarget;

	private float originalScale;

	public float scale = 100;

	void Awake() {
		// The starting scale is kept so Reset can restore it.
		originalScale = scale;
	}

	public void SetTarget(Vector3 pos, Quaternion rotation) {
		arTarget.position = pos;
		arTarget.rotation = rotation;

		// set wcc rotation to the opposite of the arTarget, then the camera will rotate with its caught table
		worldCameraContainer.rotation = Quaternion.Inverse(arTarget.rotation);
		// The world camera is enabled only once a target has been set.
		worldCamera.enabled = true;
		Go.killAllTweensWithTarget(arTarget);

	}

	public void Reset() {
		scale = originalScale;
	}

	public void LateUpdate() {

		UpdateLink();
	}

	public void UpdateLink() {
		var delta = arCamera.transform.position - arTarget.position;
		worldCameraContainer.position = worldTarget.position;
		// An AR camera 0.02 right of the target with scale 100 puts the world camera 2 units right
		// in the container's local space.
		worldCamera.transform.localPosition = delta * scale;
		worldCamera.transform.localRotation = arCamera.transform.rotation;
		worldCamera.projectionMatrix = arCamera.projectionMatrix;
	}
}
