/*
 * Moves parallax-locked background meshes against the camera's motion while a split exists and is
 * unlocked. Start assigns HandleAction to splitManager.OnPerformSplit, replacing any earlier
 * handler, and HandleAction resets the reference camera position. LateUpdate measures how far the
 * camera moved since the last processed frame. It then shifts each flagged mesh on both sides of
 * the split by an amount that scales with its depth.
 */
using UnityEngine;
using System.Collections.Generic;

public class MovingBackgroundTest : MonoBehaviour 
{
	Vector3 origCamPos;
	Vector3 deltaPos;
	Vector3 lastPos;
	public bool log;
	float camZ;
	float farPlane;
	float farPlaneRatio;
	public float scaler = 1;
	List<SplittableMesh> movedObjects = new List<SplittableMesh>();

	// Use this for initialization
	void Start ()
	{
		GameController.instance.splitManager.OnPerformSplit = HandleAction;
	}

	void HandleAction (SplitData splitData)
	{
		origCamPos = GameController.instance.cameraController.xform.position;
		lastPos = origCamPos;
	}

	void LateUpdate ( )
	{
		var split = GameController.instance.splitManager.CurrentSplit;
		if (split == null)
		{
			return;
		}

		if (split.locked)
		{
			return;
		}

		var cameraController = GameController.instance.cameraController;
		var pos = cameraController.xform.position;
		deltaPos = pos - lastPos;
		if (deltaPos.sqrMagnitude == 0)
		{
			return;
		}

		camZ = pos.z;
		farPlane = cameraController.cam.farClipPlane;
		farPlaneRatio = 15f / farPlane;
		if (log) {
			Debug.Log(string.Format("DELTAPOS={0}, {1}", deltaPos.x, deltaPos.y ));
		}

		foreach (var mesh in split.leftList)
		{
			if (mesh.rootSplittableMesh.lockParallaxOnSplit) MoveBGElement(mesh);
		}

		foreach (var mesh in split.rightList)
		{
			if (mesh.rootSplittableMesh.lockParallaxOnSplit) MoveBGElement(mesh);
		}
		// The duplicate guard only lasts for one frame.
		movedObjects.Clear();

		// Not updated while the split is missing or locked, so the first unlocked frame applies
		// all camera travel since then, unless a split resets it first.
		lastPos = pos;
	}

	void MoveBGElement ( SplittableMesh mesh )
	{
		// A mesh reached from both lists, or through a child's parentObject, is moved only once
		// per frame.
		if (movedObjects.Contains(mesh)) {
			return;
		}
		movedObjects.Add(mesh);
		// Equals (z/far)/(15/far) = z/15, so farPlane cancels out. A mesh at z 30 moves twice the
		// camera delta, in the opposite direction, times scaler.
		float deltaRatio = (mesh.xform.position.z / farPlane) / farPlaneRatio;
		Vector3 newDeltaPos = -deltaPos * deltaRatio * scaler;
		mesh.xform.Translate(newDeltaPos, Space.World);
		if (log) {
			Debug.Log(string.Format("OBJECT Z={0} DELTAPOS={1}, {2}", mesh.xform.position.z, newDeltaPos.x, newDeltaPos.y ), mesh);
		}
		// Recurses up the split parent chain so the object a piece split from moves with it.
		if (mesh.splitMesh != null && mesh.splitMesh.parentObject != null)
		{
			MoveBGElement(mesh.splitMesh.parentObject);
		}

	}
}
