/*
 * While a split is active, each LateUpdate moves meshes whose root has lockParallaxOnSplit by an
 * amount tied to the camera's movement since the last frame, scaled by the mesh's depth. Each
 * split resets the reference camera position. Both split lists are processed, and movedParents
 * makes sure a shared parent is shifted only once per frame.
 */
using System;
using UnityEngine;

public class ParallaxLocker : MonoBehaviour
{
	private FastList<SplittableMesh> movedParents = new FastList<SplittableMesh>(64);
	public SplitManager splitManager;
	public CameraController cameraController;

	Vector3 lastPos;
	Vector3 origCamPos;
	Vector3 deltaPos;

	private float farPlane;
	private float farPlaneRatio;
	private float slideRatio;
	// Use this for initialization
	void Start()
	{
		farPlane = cameraController.cam.farClipPlane;
		// For example, a far plane of 100 gives 0.15.
		farPlaneRatio = 15f / farPlane;
		slideRatio = farPlane / farPlaneRatio;
	}

	void OnEnable()
	{
		// Subscribing here needs GameController.instance to already exist when this is enabled.
		GameController.instance.splitManager.OnPerformSplit += OnSplit;
	}

	void OnDisable()
	{
		GameController.instance.splitManager.OnPerformSplit -= OnSplit;
	}

	void OnSplit(SplitData split)
	{
		origCamPos = GameController.instance.cameraController.xform.position;
		lastPos = origCamPos;
	}

	// Update is called once per frame
	void LateUpdate()
	{
		var split = splitManager.CurrentSplit;
		if (split == null) return;

		var cameraPos = cameraController.xform.position;
		deltaPos = cameraPos - lastPos;
		// Nothing is shifted when the camera has not moved.
		if (deltaPos.sqrMagnitude == 0f) return;
		ShiftLockedMeshes(split.leftList);
		ShiftLockedMeshes(split.rightList);
		// Cleared only after both lists, so a parent reached from both sides still moves once this
		// frame.
		movedParents.Clear();

		lastPos = cameraPos;
	}

	void ShiftLockedMeshes(FastList<SplittableMesh> meshList)
	{
		int numMeshes = meshList.length;
		SplittableMesh[] meshArray = meshList.array;

		for (int i = 0; i < numMeshes; i++)
		{
			SplittableMesh mesh = meshArray[i];
			if (mesh.rootSplittableMesh.lockParallaxOnSplit)
			{
				ShiftLockedMesh(mesh);
			}
		}
	}

	void ShiftLockedMesh(SplittableMesh mesh)
	{
		// Dividing by farPlane and then by 15 / farPlane reduces to z / 15. A root at z 30 gives
		// 2, so a camera step of 1 to the right moves the mesh 2 to the left.
		float amount = (mesh.rootSplittableMesh.unsplitPosition.z / farPlane / farPlaneRatio);
		Vector3 newPos = -deltaPos * amount;
		mesh.xform.Translate(newPos, Space.World);

		// The split parent is shifted recursively, and movedParents stops it from being moved
		// twice.
		if (mesh.splitMesh != null && mesh.splitMesh.parentObject != null && !movedParents.Contains(mesh.splitMesh.parentObject))
		{
			movedParents.Add(mesh.splitMesh.parentObject);
			ShiftLockedMesh(mesh.splitMesh.parentObject);
		}
	}
}
