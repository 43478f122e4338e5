/*
 * Each LateUpdate copies the target camera's field of view onto this object's camera.
 */
using UnityEngine;

public class CopyCameraSettings : MonoBehaviour {

	[System.NonSerialized()]
	public Camera selfCam;

	public Camera targetCam;

	void Start() {
		selfCam = GetComponent<Camera>();
	}

	void LateUpdate() {
		if( targetCam == null ) {
			return;
		}
		selfCam.fieldOfView = targetCam.fieldOfView;
	}
}
