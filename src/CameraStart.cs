/*
 * Marks where the game camera starts a level. In play mode, Awake moves GameController's camera
 * here, or to restartTarget on a retry, keeping the camera's own Z. It then registers itself as
 * camStart and applies customZoomScaler through the FoV helper. In edit mode, or without a
 * GameController, it does nothing.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CameraStart : MonoBehaviour {

    [Tooltip("On restart, use this transform instead.")]
    public Transform restartTarget;

    // allows them to zoom in more for small levels
    public float customZoomScaler = 1f;

    void Awake() {
        if (!GameController.instance) {
            return;
        }

        if (Application.isPlaying) {
            GameController.instance.gameCamera.transform.position = GetPosition(GameController.instance.gameCamera.gameObject);
            GameController.instance.camStart = this;
            CameraFoVHelper fovHelper = GameController.instance.cameraController.fovHelper;
            if (fovHelper != null) {
                fovHelper.fovScaler = customZoomScaler;
                fovHelper.UpdateFoV();
            }
        }
    }

    public Vector3 GetPosition(GameObject camera) {
        Transform target = transform;
        // Without a GameController this counts as no retry, so the object's own transform is used.
        bool isRetry = (GameController.instance != null ? GameController.instance.IsRetry : false);
        if (isRetry && restartTarget != null) { target = restartTarget; }
        
        return target.position.SetZ(camera.transform.position.z);
    }
}
