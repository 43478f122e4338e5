/*
 * Runs the ARKit world-tracking session and mirrors its camera pose onto a Unity camera every
 * frame. Start optionally launches the session, and StartSession either resumes tracking or resets
 * tracking and anchors using a horizontal-plane, gravity-aligned configuration. OnEnable and
 * OnDisable pair subscriptions to the native session's static events, recording the tracking state
 * and forwarding failures and interruptions to arController. Update does nothing until
 * StartSession has assigned arSession.
 */
using UnityEngine;
using UnityEngine.XR.iOS;


/**
 * AR Parent 
 * 
 *  This is a singleton parent class that runs all the AR session management code
 * 	so that returning to the main game scene or restarting AR maintains a consistent session.
 */
public class ARManager : MonoBehaviour {

	
	public UnityARSessionNativeInterface arSession;
	public Camera arCamera;
	public ARController arController;
	public TargetFinder targetFinder;
	public CameraScaleLink scaleLink;

	public bool autostartSession = true;

	/// <summary>
	/// Written by the tracking-changed event handler each time ARKit reports a new camera tracking
	/// state.
	/// </summary>
	public ARTrackingState trackingState;
	public ARTrackingStateReason trackingReason;

	private ARTrackingState lastTrackingState;
	private ARTrackingStateReason lastTrackingReason;

	void Start() {
		if (autostartSession) {
			StartSession(false);
		}
	}

	/// <summary>
	/// Static, so any caller can build the same configuration that StartSession runs.
	/// </summary>
	public static ARKitWorldTrackingSessionConfiguration GetSessionConfig() {
		return new ARKitWorldTrackingSessionConfiguration ()
		{
			planeDetection = UnityARPlaneDetection.Horizontal,  // UnityARPlaneDetection.Horizontal is planes on the floor
			alignment = UnityARAlignment.UnityARAlignmentGravity,
			getPointCloudData = true,
			enableLightEstimation = true
		};
	}

	public void StartSession(bool clearTracking = false) {
		Application.targetFrameRate = 60;		// unity smoothing
		arSession = UnityARSessionNativeInterface.GetARSessionNativeInterface ();
		ARKitWorldTrackingSessionConfiguration config = GetSessionConfig();

		// Reset tracking AND remove anchors == recenters and drops ARKit detected anchors.
		if (clearTracking) {
			var option =
				UnityARSessionRunOption.ARSessionRunOptionResetTracking |
				UnityARSessionRunOption.ARSessionRunOptionRemoveExistingAnchors;
			arSession.RunWithConfigAndOptions(config, option);
		} else {
			arSession.RunWithConfig(config);
		}
	}

	public void StopSession() {
		Debug.Log("ARManager::StopSession");
		// StopSession can run before any StartSession, for example when autostartSession is false,
		// so arSession may still be null.
		if (arSession != null) {
			arSession.Pause ();
		}
	}

	/// <summary>
	/// The session events are static, so each handler added here is removed in OnDisable; otherwise
	/// a disabled or destroyed component would keep receiving callbacks.
	/// </summary>
	void OnEnable() {
		UnityARSessionNativeInterface.ARSessionTrackingChangedEvent += UnityARSessionNativeInterface_ARSessionTrackingChangedEvent;

		UnityARSessionNativeInterface.ARSessionFailedEvent += OnSessionFailed;
		UnityARSessionNativeInterface.ARSessionInterruptedEvent += OnSessionInterrupted;
		UnityARSessionNativeInterface.ARSessioninterruptionEndedEvent += OnSessionInterruptEnded;
	}

	void OnDisable() {
		UnityARSessionNativeInterface.ARSessionTrackingChangedEvent -= UnityARSessionNativeInterface_ARSessionTrackingChangedEvent;

		UnityARSessionNativeInterface.ARSessionFailedEvent -= OnSessionFailed;
		UnityARSessionNativeInterface.ARSessionInterruptedEvent -= OnSessionInterrupted;
		UnityARSessionNativeInterface.ARSessioninterruptionEndedEvent -= OnSessionInterruptEnded;
	}

	void UnityARSessionNativeInterface_ARSessionTrackingChangedEvent(UnityARCamera camera) {
		trackingState = camera.trackingState;
		trackingReason = camera.trackingReason;
	}

	void Update() {

		if (arSession == null)
			return;

		// The pose is applied as a local transform, so arCamera's parent decides where the AR
		// origin sits in the scene.
		Matrix4x4 localPos = arSession.GetCameraPose ();
		arCamera.transform.localPosition = UnityARMatrixOps.GetPosition(localPos);
		arCamera.transform.localRotation = UnityARMatrixOps.GetRotation(localPos);
		// Copying the projection keeps the Unity camera's field of view matched to the device
		// camera.
		arCamera.projectionMatrix = arSession.GetCameraProjection();
	}



	/// <summary>
	/// The error is shown in a dialog and also passed to arController, in upper case after a
	/// localized prefix.
	/// </summary>
	void OnSessionFailed(string error) {
		Debug.LogError("SESSION FAILED. "+error);
		ARUtil.ShowError(LocalizationExtensions.Localize("ui_error"), error);
		arController.HandleError(LocalizationExtensions.Localize("ui_error") + ": "+error.ToUpper());
	}

	void OnSessionTrackingChanged(UnityARCamera cam) {
	}

	void OnSessionInterrupted() {
		Debug.LogWarning("SESSION INTERRUPTED");
		// Interruptions are reported as true when they begin and false when they end.
		arController.Interrupted(true);
	}

	void OnSessionInterruptEnded() {
		Debug.LogWarning("SESSION INTERRUPT ENDED");
		arController.Interrupted(false);
	}
}
