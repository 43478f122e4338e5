/*
 * Sets field of view for a controlled camera and an optional plain camera, on Awake and again on
 * Start, in edit mode too. Each value starts from its per-platform setting, is replaced by
 * threeByTwoOverride when the aspect is 3:2, then is multiplied by fovScaler.
 */
using UnityEngine;

// Update the camera's horizontal FoV based on the aspect ratio.
[ExecuteInEditMode]
public class CameraFoVHelper : MonoBehaviour {
	public CameraController camController;
	[Header("optional setup")]
	public UnityEngine.Camera cam;
	public PerPlatformFloat minimumFoV = new PerPlatformFloat(75f);

	[System.NonSerialized]
	public float fovScaler=1f;
	public float threeByTwoOverride=65f;

	public PerPlatformFloat defaultFoV = new PerPlatformFloat(75f);

	void Awake () {
		UpdateFoV();
	}

	void Start() {
		UpdateFoV();
	}

	public void UpdateFoV() {
		if (camController != null) {
			float fov = GetFoV(minimumFoV, camController.cam);

			camController.cam.fieldOfView = fov * fovScaler;
			camController.TargetFoV = fov * fovScaler;
			// minFoV takes the unscaled value, so fovScaler changes the current and target FoV but
			// not this floor.
			camController.minFoV = fov;
		}

		if (cam != null) {
			cam.fieldOfView = GetFoV(defaultFoV, cam) * fovScaler;
		}
	}

	float GetFoV(PerPlatformFloat ppf, Camera c) {
		float fov = ppf.Value;
		// Unhappy with the horizontal FoV of 3:2.
		float aspect = c.aspect;
		if (Mathf.Approximately(aspect, 1.5f)) {
			fov = threeByTwoOverride;
		}
		return fov;
	}
}
