/*
 * Lets walkers cross between platforms that line up on screen while being apart in the world. On
 * Start each platform turns the floor edges of its split mesh's physics outlines into segments
 * anchored to new WorldObjects, and Update refreshes their screen-space endpoints every frame.
 * UpdateBridgeLinks compares this platform's segments with those of every other registered
 * platform and records links on both sides. TransferDude tries each linked segment, projecting the
 * walker onto that segment's depth plane. After checks on scale change, floor, collision and
 * extent, it moves the walker to the target platform's background layer.
 */
using UnityEngine;
using System.Collections.Generic;

public class EscherPlatform : MonoBehaviour
{
	/// <summary>
	/// A floor edge kept three ways: local to its worldXForm anchor (fixed), in world space
	/// (refreshed by UpdatePositions) and on screen with depth in z (refreshed by Update).
	/// </summary>
	public class PlatformSegment
	{
		public Vector3 localStart, localEnd;
		public Transform worldXForm;
		public Vector3 start, end;
		public Vector3 screenStart, screenEnd;
		public WorldObject worldObject;
		public EscherPlatform owner;

	}

	public SplittableMesh splittableMesh;
	public BackgroundLayer backgroundLayer;
	public List<PlatformSegment> floorSegments = new List<PlatformSegment>();

	/// <summary>
	/// Segments of other platforms touching this one on screen; TransferDude tries them in
	/// insertion order, and CheckBridge only tests whether any exist.
	/// </summary>
	List<PlatformSegment> bridgedPlatforms = new List<PlatformSegment>();

	Transform xform;
	EscherPlatformManager manager;
	float platformZ;

	/// <summary>
	/// Single-slot buffer, so only the first floor hit of the downward cast is used.
	/// </summary>
	RaycastHit2D[] results = new RaycastHit2D[1];

	void Start()
	{
		xform = transform;
		manager = EscherPlatformManager.instance;
		if(splittableMesh == null)
			splittableMesh = GetComponent<SplittableMesh>();
		platformZ = xform.position.z;
		ExtractFloor();
	}

	void OnEnable()
	{
		// Registration follows enable state, so disabled platforms are skipped by every other
		// platform's UpdateBridgeLinks.
		ObjectRegistry.escherPlatforms.Add(this);
	}

	void OnDisable()
	{
		ObjectRegistry.escherPlatforms.Remove(this);
	}

	/// <summary>
	/// Treats each active outline as a closed polygon, so the last-to-first edge is included; for a
	/// four-point outline the edges checked are 3→0, 0→1, 1→2, 2→3. Edges PhysicsCutter classes as
	/// floor under the mesh's winding become world-space segments.
	/// </summary>
	void ExtractFloor()
	{
		for(int j = 0; j < splittableMesh.NumActivePhysics; j++)
		{
			// get raw local-space 2D physics
			var thisPhysics = splittableMesh.GetPhysics(j);

			// iterate through physics
			// iterate allows points to see the previous point
			// the previous point of the first point is the last point in the list
			Vector2 prevPoint = thisPhysics[thisPhysics.Count-1];
			for(int i = 0; i < thisPhysics.Count; i++)
			{
				Vector2 point = thisPhysics[i];
				if(PhysicsCutter.IsFloorSegment(prevPoint, point, splittableMesh.invertWinding))
				{
					CreateSegment(
						xform.TransformPoint(new Vector3(prevPoint.x, prevPoint.y, 0)),
						xform.TransformPoint(new Vector3(point.x, point.y, 0)));
					if(manager.DEBUG_LOG)
						Debug.Log("found segment.");
				}
				prevPoint = point;
			}
		}
	}

	/// <summary>
	/// Anchors the segment at its midpoint on a new GameObject with a WorldObject, storing the
	/// endpoints relative to that anchor so UpdatePositions can follow it.
	/// </summary>
	public PlatformSegment CreateSegment(Vector3 start, Vector3 end)
	{
		PlatformSegment seg = new PlatformSegment();
		seg.start = start;
		seg.end = end;
		seg.owner = this;
		GameObject go = new GameObject(name + " EscherNode");
		seg.worldXForm = go.transform;

		seg.worldXForm.position = Vector3.Lerp(start, end, 0.5f);
		seg.worldObject = go.AddComponent<WorldObject>();

		seg.localStart = seg.worldXForm.InverseTransformPoint(seg.start);
	    seg.localEnd = seg.worldXForm.InverseTransformPoint(seg.end);

		floorSegments.Add(seg);

		return seg;
	}

	/// <summary>
	/// Update's screen points derive from these world endpoints, so they stay stale until this runs
	/// after an anchor moves.
	/// </summary>
	public void UpdatePositions()
	{
		foreach(var seg in floorSegments)
		{
			seg.start = seg.worldXForm.TransformPoint(seg.localStart);
			seg.end = seg.worldXForm.TransformPoint(seg.localEnd);
		}
	}

	/// <summary>
	/// Screen z is depth in front of the camera; a negative value means the point is behind it,
	/// which the bridging code uses to skip segments.
	/// </summary>
	void Update()
	{
		var cam = GameController.instance.GameCamera;
		foreach(var seg in floorSegments)
		{
			seg.screenStart = cam.WorldToScreenPoint(seg.start);
			seg.screenEnd = cam.WorldToScreenPoint(seg.end);

			if(manager.DEBUG_LOG)
				Debug.DrawLine(seg.start, seg.end, Color.red);
		}
	}

	public void ClearBridgeLinks()
	{
		bridgedPlatforms.Clear();
	}

	public void UpdateBridgeLinks()
	{
		// don't bridge if outside is behind the portal
		if(GameController.instance.arController.portalManager.portalState == PortalManager.PortalState.OutsideBehind)
			return;

		foreach(var plat in ObjectRegistry.escherPlatforms)
		{
			// don't bridge self.
			if(plat == this)
				continue;

			// go through all segments and see if they are connected
			foreach(var segOne in plat.floorSegments)
			{
				foreach(var segTwo in floorSegments)
				{
					// Skips this platform's segment if either end is behind the camera; the other
					// segment's depths are checked inside ArePlatformsConnected.
					if(segTwo.screenStart.z < 0 || segTwo.screenEnd.z < 0)
						continue;

					if(ArePlatformsConnected(segTwo, segOne))
					{
						if(manager.DEBUG_LOG)
						{
							Debug.DrawLine(segOne.start, segOne.end, Color.yellow);
							Debug.DrawLine(segTwo.start, segTwo.end, Color.yellow);
						}
						// Contains checks keep each segment listed once even when several pairs,
						// or both platforms' passes, find the same link.
						if(!bridgedPlatforms.Contains(segOne))
							bridgedPlatforms.Add(segOne);

						if(!segOne.owner.bridgedPlatforms.Contains(segTwo))
							segOne.owner.bridgedPlatforms.Add(segTwo);
					}
				}
			}
		}
	}

	/// <summary>
	/// The first segment is the line and the second's endpoints are tested against it; either
	/// endpoint in front of the camera and under the threshold connects them. The threshold blends
	/// from near to far by the deeper average depth, e.g. near 10, far 4, min length 5, length 10
	/// and depth 10 give 0.5, so 7.
	/// </summary>
	bool ArePlatformsConnected(PlatformSegment segOne, PlatformSegment segTwo)
	{
		float d1 = LineSegment.MinimumDistanceToLineSegment(segOne.screenStart, segOne.screenEnd, segTwo.screenStart);
		float d2 = LineSegment.MinimumDistanceToLineSegment(segOne.screenStart, segOne.screenEnd, segTwo.screenEnd);

		float zOne = (segOne.screenStart.z + segOne.screenEnd.z) * 0.5f;
		float zTwo = (segTwo.screenStart.z + segTwo.screenEnd.z) * 0.5f;
		float zMax = Mathf.Max(zOne, zTwo);

		float distThreshold = Mathf.Lerp(manager.distThresholdNear, manager.distThresholdFar, Mathf.Clamp01((zMax - manager.distThresholdMinLength) / manager.distThresholdLength));
		if((d1 < distThreshold && segTwo.screenStart.z > 0) || (d2 < distThreshold && segTwo.screenEnd.z > 0))
			return true;
		return false;
	}

	/// <summary>
	/// Ignores the walker and reports only whether any link is recorded.
	/// </summary>
	public bool CheckBridge(WalkyDude dude)
	{
		return bridgedPlatforms.Count > 0;
	}

	/// <summary>
	/// Casts the camera ray through worldPoint's pixel onto a plane facing world z through the
	/// target segment's start, so the result looks identical on screen. On a miss it returns false
	/// with the input point.
	/// </summary>
	bool GetProjectedPoint(Vector3 worldPoint, PlatformSegment platformToProjectOnto, out Vector3 projectedPoint)
	{
		var cam = GameController.instance.GameCamera;

		Vector3 screenPoint = cam.WorldToScreenPoint(worldPoint);
		Plane plane = new Plane(Vector3.forward, platformToProjectOnto.start);
		Ray ray2 = cam.ScreenPointToRay(screenPoint);
		float outDistance = 0;
		if(!plane.Raycast(ray2, out outDistance))
		{
			projectedPoint = worldPoint;
			return false;
		}
		projectedPoint = ray2.GetPoint(outDistance);
		return true;
	}

	public bool TransferDude(WalkyDude dude)
	{
		var cam = GameController.instance.GameCamera;

		foreach(var plat in bridgedPlatforms)
		{
			// as the platform connects seamlessly on screen
			Vector3 orig = dude.xform.position;

			// clip the dude to the platform
			Vector3 projectedPoint;
			if(!GetProjectedPoint(orig, plat, out projectedPoint))
			{
				Debug.Log("Projected point not on plane");
				continue;
			}

			Vector3 oldScreenPoint = cam.WorldToScreenPoint(dude.xform.position);
			Vector3 destScreenPoint = cam.WorldToScreenPoint(projectedPoint);

			// check the scale delta
			float scaleDelta = (destScreenPoint.z / cam.farClipPlane) / ((oldScreenPoint.z / cam.farClipPlane));
			if(scaleDelta > manager.maxScaleDiff || scaleDelta < manager.minScaleDiff)
			{
                Debug.Log("Scale delta too much to transfer");
				continue;
			}

			// find the point to raycast from by going forward from the current position by its radius + some padding
			Vector3 testPoint;
			// Folds the ratio to at most 1 (2 becomes 0.5, 0.5 stays 0.5), so the look-ahead
			// shrinks whichever way depth changes.
			float radiusScaler = scaleDelta > 1f ? 1f / scaleDelta : scaleDelta;
			// Probes 2.5 radii ahead in the facing direction before projecting onto the target
			// plane.
			if(!GetProjectedPoint(new Vector3(orig.x + (dude.config.radius * 2.5f * radiusScaler * dude.DirectionScaler), orig.y, orig.z), plat, out testPoint))
			{
				Debug.Log("Projected point not on plane");
				continue;
			}

			// draw a ray to debug
			Debug.DrawLine(new Vector3(testPoint.x, testPoint.y, plat.start.z), new Vector3(testPoint.x, testPoint.y - (dude.radius * 4f), plat.start.z), Color.red, 1f);

			// raycast from that point downwards to find the proper physics
			int num;
			// Searches four radii down, only on the destination platform's physics layer.
			num = Physics2D.RaycastNonAlloc(testPoint, Vector2.down, results, dude.radius * 4f, plat.owner.backgroundLayer.physicsLayer.value);
			
			// ensure did not miss the floor
			if(num == 0)
			{
				Debug.Log("not sure it's a valid point. couldn't find the floor!");
				continue;
			}

			// Stands the walker one radius above the floor hit, keeping testPoint's depth.
			Vector3 finalPoint = testPoint;
			finalPoint.x = results[0].point.x;
			finalPoint.y = results[0].point.y + dude.radius;

			if(plat.owner.backgroundLayer.colliderQuerySystem.QuerySplitCircle(finalPoint, dude.radius * 0.5f))
			{
				Debug.Log("Collision bad at destination point.");
				continue;
			}

			if(manager.DEBUG_LOG)
			{
				DebugUtil.DebugDrawCircle(new Vector3(orig.x + (dude.config.gapHopDistance * dude.DirectionScaler), orig.y, orig.z), dude.radius, Color.red, 5f, false);
				DebugUtil.DebugDrawCircle(projectedPoint, dude.radius, Color.green, 5f, false);
				DebugUtil.DebugDrawCircle(finalPoint, dude.radius, Color.yellow, 5f, false);
			}

			// ensure the point is within the bounds of the platform

			float minEdge = Mathf.Min(plat.start.x, plat.end.x);
			float maxEdge = Mathf.Max(plat.start.x, plat.end.x);

			// Extent check uses world x only, against the segment's endpoints; manager.edgePadding
			// appears only in the log text.
			if(finalPoint.x < minEdge || finalPoint.x > maxEdge)
			{
				if(manager.DEBUG_LOG)
					Debug.Log("not on platform. point.x=" + finalPoint.x + 
						"   minEdge " + minEdge + 
						"   maxEdge " + maxEdge + 
						"   padding " + manager.edgePadding);
				continue;
			}

			// finalize the teleportation
			dude.xform.position = projectedPoint;
			dude.SetBackgroundLayer(plat.owner.backgroundLayer, false);
			dude.EscherScaleTransfer(scaleDelta, 1f, GoEaseType.Linear);

			var state = dude.EscherTransferState;
			state.targetPos = finalPoint;
			dude.SetState(state);
			return true;
		}
		// Reached when no link exists or every link fails a check; the walker is left unchanged in
		// that case.
		return false;
	}
}
