using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Rebuilds the split of dynamic meshes and world objects every frame from their unsplit state,
/// applying each SplitData on the stack in order.
/// </summary>
public class DynamicSplitter : MonoBehaviour
{
	public Splitter splitter;
	public bool debugBreakPerFold;
	public bool debugDraw;

	private MeshClassifier.Output classifierOutput = new MeshClassifier.Output();
	private SplitCutOutput splitOutput = new SplitCutOutput();

	private FastList<SplitMesh> createdObjects = new FastList<SplitMesh>(20);
	private FastList<SplittableMesh> dynamicObjects = new FastList<SplittableMesh>(64);

	
	public bool physicsOnlyFixedUpdate = true;

	/// <summary>
	/// Physics-pool pieces are rebuilt here so colliders match the fixed step; LateUpdate then
	/// rebuilds everything else for rendering.
	/// </summary>
	private void FixedUpdate()
	{
		DoDynamicSplit(physicsOnlyFixedUpdate);
		DoDynamicWorldObjects(true);
	}

	private void LateUpdate()
	{
		// With physicsOnly false every created piece is returned, including the physics-pool ones
		// made during FixedUpdate, so each frame starts from unsplit meshes.
		DoDynamicSplit();
		DoDynamicWorldObjects(false);
	}

	public void DoDynamicSplit(bool physicsOnly = false)
	{
		Cutter cutter = splitter.cutter;
		
		// reset created objects
		for(int i = 0; i < createdObjects.length; i++)
		{
			SplitMesh mesh = createdObjects[i];

			// In a physics-only pass, pieces not taken from the physics pool are left alone; they
			// belong to the LateUpdate pass.
			if(!mesh._isFromPhysicsPool && physicsOnly)
				continue;

			// Marks the piece reserved before returning its builder; ClearReservedPoolObjects at
			// the end of the pass releases the reservations for this pass.
			cutter.reservationManager.SetPoolObjectReserved(mesh);
			mesh.DynamicReset();
			cutter.ReturnMeshBuilder(mesh.meshBuilder);
			mesh.meshBuilder = null;
			mesh.splittableMesh.meshBuilder = null;
			// Removing while iterating forward needs the i-- so the element shifted into slot i is
			// not skipped.
			createdObjects.RemoveAt(i);
			i--;
		}
		dynamicObjects.Clear();
		
		// reset old meshes and populate dynamicObjects
		SplittableMesh[] sourceMeshes = SplittableMesh.dynamicMeshList.array;
		int sourceCount = SplittableMesh.dynamicMeshList.length;

		for(int i = 0; i < sourceCount; i++)
		{
			SplittableMesh sm = sourceMeshes[i];
			
			// Sources disabled as deactivated by the previous frame's cuts are re-enabled so they
			// can be cut again from scratch.
			if(!sm.enabled)
				sm.enabled = true;

			// only generate dynamic stuff from dynslice objects with physics.
			if(physicsOnly && !sm.hasPhysics)
				continue;

			
			dynamicObjects.Add(sm);

			// reset to original position
			sm.children.Clear();
			// Every cut is reapplied from the unsplit position, so offsets never build up across
			// frames.
			sm.xform.position = sm.unsplitPosition;

			if(sm.dynamicBoundingCircle)
				sm.GenerateBoundingCircle();
		}

		// Reservations are still cleared on the early exit so pieces reserved above are not held
		// past this pass.
		if(splitter.splitStack.Count == 0 || dynamicObjects.length == 0)
		{
            splitter.cutter.reservationManager.ClearReservedPoolObjects(physicsOnly);
            return;
		}
		
		if(debugDraw)
		{
			for(int i = 0; i < dynamicObjects.length; i++)
			{
				SplittableMesh mesh = dynamicObjects[i];
				DebugUtil.DebugDrawMesh(mesh.meshFilter.sharedMesh, mesh.xform, Color.magenta);
			}
		}
		
		// Slivers, validation and snap points are off for per-frame cuts and must be turned back
		// on below; an exception between here and there leaves them off.
		PhysicsCutter.ENABLE_SLIVERS = false;
		PhysicsCutter.ENABLE_VALIDATION = false;
		PhysicsCutter.ENABLE_SNAP_POINTS = false;
		
		// Order matters: each split works on the pieces the earlier splits produced, since created
		// meshes join dynamicObjects.
		for(int splitDataIndex = 0; splitDataIndex < splitter.splitStack.Count; splitDataIndex++)
		{
			SplitData splitData = splitter.splitStack[splitDataIndex];
			
			classifierOutput.Clear();
			Splitter.GetMeshList(dynamicObjects, splitData, classifierOutput);
			
			// cut the mesh in two, assigning paired objects into createdLeftList and createdRightList
			splitOutput.Clear();
			splitter.ApplyCuts(splitData, splitOutput, classifierOutput, physicsOnly);

			createdObjects.AddRange(splitOutput.createdMeshes);

			// add split created meshes to the internal list
			for(int i = 0; i < splitOutput.createdMeshes.Count; i++)
			{
				SplitMesh createdMesh = splitOutput.createdMeshes[i];
				dynamicObjects.Add(createdMesh.splittableMesh);
				
				// remove the created object from the list of regular meshes
				SplittableMesh.meshList.Remove(createdMesh.splittableMesh);

				// Taken before the offset below, so a later split in this loop sees the piece at
				// its pre-offset place.
				createdMesh.splittableMesh.unsplitPosition = createdMesh.splittableMesh.xform.position;
			}

			// move each created object to its split position. 
			OffsetSplitResults(splitOutput, splitData, splitData.leftOffset, splitOutput.leftList, Color.blue);
			OffsetSplitResults(splitOutput, splitData, splitData.rightOffset, splitOutput.rightList, Color.green);
			
			// remove deactivated meshes so they don't get recut
			for(int i = 0; i < splitOutput.deactivatedMeshes.Count; i++)
			{
				SplittableMesh deactivated = splitOutput.deactivatedMeshes[i];
				dynamicObjects.Remove(deactivated);
			}
			
			if(debugBreakPerFold)
				Debug.Break();
		}
		
		PhysicsCutter.ENABLE_SLIVERS = true;
		PhysicsCutter.ENABLE_VALIDATION = true;
		PhysicsCutter.ENABLE_SNAP_POINTS = true;

        splitter.cutter.reservationManager.ClearReservedPoolObjects(physicsOnly);
    }

	/// <summary>
	/// Recuts one static mesh through the whole split stack and stores the results in each
	/// SplitData, unlike the dynamic pass which throws them away each frame.
	/// </summary>
	public void ResplitStaticMesh(SplittableMesh mesh)
	{
		if(mesh.isDynamic)
			return;
		if(splitter.splitStack.Count == 0)
			return;

		// first, return all children of this mesh
		ReturnChildren(mesh);
		mesh.xform.position = mesh.unsplitPosition;
		mesh.enabled = true;

		staticResplitList.Clear();
		staticResplitList.Add(mesh);

		for(int splitDataIndex = 0; splitDataIndex < splitter.splitStack.Count; splitDataIndex++)
		{
			SplitData splitData = splitter.splitStack[splitDataIndex];
			
			classifierOutput.Clear();
			Splitter.GetMeshList(staticResplitList, splitData, classifierOutput);
			
			// cut the mesh in two, assigning paired objects into createdLeftList and createdRightList
			splitOutput.Clear();
			splitter.ApplyCuts(splitData, splitOutput, classifierOutput, false);
			// The results are appended to the SplitData lists so ReturnChildren can later remove
			// them by reference.
			splitData.createdMeshes.AddRange(splitOutput.createdMeshes);
			splitData.deactivatedMeshes.AddRange(splitOutput.deactivatedMeshes);
			splitData.leftList.AddRange(splitOutput.leftList);
			splitData.rightList.AddRange(splitOutput.rightList);

			
			// remove the ones from the resplit list that ended up deactivated 
			foreach (SplittableMesh deactivated in splitOutput.deactivatedMeshes)
			{
				staticResplitList.Remove(deactivated);
			}
			
			// add the split results to the resplit
			foreach(SplitMesh created in splitOutput.createdMeshes)
			{
				staticResplitList.Add(created.splittableMesh);
				created.splittableMesh.unsplitPosition = created.splittableMesh.xform.position;
			}

			// move each created object to its split position. 
			OffsetSplitResults(splitOutput, splitData, splitData.leftOffset, splitOutput.leftList, Color.blue);
			OffsetSplitResults(splitOutput, splitData, splitData.rightOffset, splitOutput.rightList, Color.green);
			
			
			// Deactivation comes after the offsets so only the source meshes that were cut are
			// hidden, and the pieces keep showing.
			MeshDeactivationManager.DeactivateList(splitOutput.deactivatedMeshes);
		}
	}

	private List<SplittableMesh> staticResplitList = new List<SplittableMesh>();
	
	/// <summary>
	/// Offset the results of a dynamic split
	/// </summary>
	public void OffsetSplitResults(SplitCutOutput output, SplitData splitData, Vector2 shiftAmount, FastList<SplittableMesh> outputList, Color debugColor)
	{
		for(int i = 0; i < outputList.Count; i++)
		{
			SplittableMesh mesh = outputList[i];

			mesh.xform.Translate((Vector3)shiftAmount, Space.World);
			if(debugDraw)
				DebugUtil.DebugDrawMesh(mesh.meshFilter.sharedMesh, mesh.xform, debugColor);
		}
	}

	public void ReturnChildren(SplittableMesh mesh, int recurseDepth = 0)
	{
		// Depth cap of 16 stops a parent cycle from overflowing the stack; deeper children are
		// left unreturned.
		if(recurseDepth > 16)
		{
			Debug.LogError("ruh roh. ReturnChildren stack became too deep. Aborting.");
			return;
		}

		// scratch our references for this mesh,
		List<SplitData> stack = GameController.instance.splitManager.splitter.splitStack;
		for(int splitIndex = 0; splitIndex < stack.Count; splitIndex++)
		{
			SplitData data = stack[splitIndex];
			
			// Takes this mesh out of every split's result lists before its children go back to the
			// pool.
			data.deactivatedMeshes.Remove(mesh);
			data.leftList.Remove(mesh);
			data.rightList.Remove(mesh);
			if (mesh.splitMesh != null)
				data.createdMeshes.Remove(mesh.splitMesh);
		}
		
		// return our children meshes (fixes splitMeshes not existing)
		for(int childIndex = 0; childIndex < mesh.children.length; childIndex++)
		{
			SplitMesh child = mesh.children.array[childIndex];

			// Skips a self-parented child, which would otherwise recurse until the depth cap.
			if(child.splittableMesh == mesh)
			{
				Debug.LogError("SplittableMesh became a child of itself. ruh roh.");
				continue;
			}

			// return all grands-children, and their children
			ReturnChildren(child.splittableMesh, recurseDepth + 1);
			
			// return the child.
			splitter.cutter.ReturnSplitMesh(child);
		}
		// remove all references to our children.
		mesh.children.Clear();

		// this object still exists in the scene and can be cut again, of course.
	}
	
	/// <summary>
	/// Returns every created piece that came from the mesh or is the mesh itself, unlinking it from
	/// its parent first.
	/// </summary>
	public void RemoveDynamicMesh(SplittableMesh mesh)
	{
		for(int i = 0; i < createdObjects.length; i++)
		{
			SplitMesh created = createdObjects[i];

			if(created.parentObject.rootSplittableMesh == mesh || created.splittableMesh == mesh)
			{
				created.parentObject.children.Remove(created);
				createdObjects.RemoveAt(i);
				i--;
				splitter.cutter.ReturnSplitMesh(created);
			}
		}
	}

	/// <summary>
	/// Moves each world object by the offset of the side of every split line it lands on, starting
	/// from its unsplit local position.
	/// </summary>
	public void DoDynamicWorldObjects(bool isFixedUpdate)
	{
		List<SplitData> splitStack = splitter.splitStack;

		foreach(DynamicWorldObject dynObj in DynamicWorldObject.dynamicObjectList)
		{
			if(isFixedUpdate && !dynObj.runInFixedUpdate)
				continue;

			// reset position
			dynObj.xform.localPosition = dynObj.unsplitLocalPosition;
			
			Vector3 position = dynObj.xform.position;
			
			for(int splitDataIndex = 0; splitDataIndex < splitStack.Count; splitDataIndex++)
			{
				SplitData splitData = splitStack[splitDataIndex];
				
				// The line is taken at the object's own depth, and the position tested is the one
				// already shifted by the earlier splits.
				if(splitData.GetLineAtZ(position.z).GetSide(position))
				{
					position.x += splitData.rightOffset.x;
					position.y += splitData.rightOffset.y;
				}
				else
				{
					position.x += splitData.leftOffset.x;
					position.y += splitData.leftOffset.y;
				}
			}
			dynObj.xform.position = position;
		}
	}
}
