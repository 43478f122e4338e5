// Stand-in for the ARKit plug-in (UnityEngine.XR.iOS, off-device): a session that runs and pauses, with tracking, hit results, interruptions, failures, frames (light estimate) and plane anchors given by the host.
using System;
using System.Collections.Generic;

namespace UnityEngine.XR.iOS
{
	public enum UnityARPlaneDetection { None, Horizontal }
	public enum UnityARAlignment { UnityARAlignmentGravity, UnityARAlignmentGravityAndHeading, UnityARAlignmentCamera }
	[Flags] public enum UnityARSessionRunOption { ARSessionRunOptionResetTracking = 1, ARSessionRunOptionRemoveExistingAnchors = 2 }
	public enum ARTrackingState { ARTrackingStateNotAvailable, ARTrackingStateLimited, ARTrackingStateNormal }
	public enum ARTrackingStateReason { ARTrackingStateReasonNone, ARTrackingStateReasonInitializing, ARTrackingStateReasonExcessiveMotion, ARTrackingStateReasonInsufficientFeatures, ARTrackingStateReasonRelocalizing }
	[Flags] public enum ARHitTestResultType { ARHitTestResultTypeFeaturePoint = 1, ARHitTestResultTypeExistingPlaneUsingExtent = 16 }

	public struct ARKitWorldTrackingSessionConfiguration
	{
		public UnityARPlaneDetection planeDetection;
		public UnityARAlignment alignment;
		public bool getPointCloudData;
		public bool enableLightEstimation;
		public static bool hostSupported = true;
		/// <summary>
		/// IsSupported only reads the static hostSupported flag, which the host sets. The plug-in
		/// asks the device whether world tracking is supported.
		/// </summary>
		public bool IsSupported { get { return hostSupported; } }
	}

	public struct UnityARLightEstimate { public float ambientIntensity; }

	public struct UnityARCamera
	{
		public ARTrackingState trackingState;
		public ARTrackingStateReason trackingReason;
		public UnityARLightEstimate lightEstimation;
	}

	public struct ARPoint { public double x, y; }

	public struct ARHitTestResult
	{
		public ARHitTestResultType type;
		public string anchorIdentifier;
		public double distance;
		public Matrix4x4 worldTransform;
	}

	public class ARPlaneAnchor
	{
		public string identifier;
		public Vector3 center, extent;
		public Matrix4x4 transform = Matrix4x4.identity;
	}

	public class UnityARSessionNativeInterface
	{
		static UnityARSessionNativeInterface session;

		public static event Action<UnityARCamera> ARFrameUpdatedEvent, ARSessionTrackingChangedEvent;
		public static event Action<string> ARSessionFailedEvent;
		public static event Action ARSessionInterruptedEvent, ARSessioninterruptionEndedEvent;
		public static event Action<ARPlaneAnchor> ARAnchorAddedEvent, ARAnchorUpdatedEvent;

		public bool running;
		public UnityARCamera camera;
		public Matrix4x4 cameraPose = Matrix4x4.identity, cameraProjection = Matrix4x4.identity;
		public readonly List<ARHitTestResult> hitResults = new List<ARHitTestResult>();

		public static UnityARSessionNativeInterface GetARSessionNativeInterface()
		{
			return session ?? (session = new UnityARSessionNativeInterface());
		}

		public static void HostReset()
		{
			session = null;
			ARFrameUpdatedEvent = ARSessionTrackingChangedEvent = null;
			ARSessionFailedEvent = null;
			ARSessionInterruptedEvent = ARSessioninterruptionEndedEvent = null;
			ARAnchorAddedEvent = ARAnchorUpdatedEvent = null;
			UnityARVideo.hasRenderedFrame = false;
		}

		public void RunWithConfig(ARKitWorldTrackingSessionConfiguration config) { RunWithConfigAndOptions(config, 0); }

		public void RunWithConfigAndOptions(ARKitWorldTrackingSessionConfiguration config, UnityARSessionRunOption options)
		{
			// This stub ignores the config and options and only sets running. The plug-in starts
			// the native session with them, so plane detection, light estimation, resetting
			// tracking and removing anchors have no effect here.
			running = true;
		}

		public void Pause() { running = false; }
		public Matrix4x4 GetCameraPose() { return cameraPose; }
		public Matrix4x4 GetCameraProjection() { return cameraProjection; }

		public List<ARHitTestResult> HitTest(ARPoint point, ARHitTestResultType types)
		{
			// This stub ignores the point and returns every host-given result whose type matches.
			// The plug-in hit-tests at that screen point.
			return hitResults.FindAll(r => (r.type & types) != 0);
		}

		public void HostSetTracking(ARTrackingState state, ARTrackingStateReason reason)
		{
			camera.trackingState = state;
			camera.trackingReason = reason;
			ARSessionTrackingChangedEvent?.Invoke(camera);
		}

		public void HostInterrupt(bool interrupted)
		{
			if (interrupted) ARSessionInterruptedEvent?.Invoke();
			else ARSessioninterruptionEndedEvent?.Invoke();
		}

		public void HostFail(string error)
		{
			running = false;
			ARSessionFailedEvent?.Invoke(error);
		}

		public void HostFrame(float ambientIntensity)
		{
			camera.lightEstimation.ambientIntensity = ambientIntensity;
			ARFrameUpdatedEvent?.Invoke(camera);
		}

		public void HostAnchor(ARPlaneAnchor anchor, bool added)
		{
			(added ? ARAnchorAddedEvent : ARAnchorUpdatedEvent)?.Invoke(anchor);
		}
	}

	public static class UnityARMatrixOps
	{
		public static Vector3 GetPosition(Matrix4x4 m) { return new Vector3(m[0, 3], m[1, 3], -m[2, 3]); }

		public static Quaternion GetRotation(Matrix4x4 m)
		{
			return Quaternion.LookRotation(new Vector3(-m[0, 2], -m[1, 2], m[2, 2]), new Vector3(m[0, 1], m[1, 1], -m[2, 1]));
		}
	}

	public class UnityARUtility
	{
		public static GameObject UpdatePlaneWithAnchorTransform(GameObject plane, ARPlaneAnchor anchor)
		{
			plane.transform.position = UnityARMatrixOps.GetPosition(anchor.transform);
			plane.transform.rotation = UnityARMatrixOps.GetRotation(anchor.transform);
			return plane;
		}
	}

	public class UnityARVideo : MonoBehaviour
	{
		public static bool hasRenderedFrame { get; set; }
	}
}
