using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Unity.IL2CPP.CompilerServices;

[Il2CppSetOption(Option.NullChecks, false)]
public class PhysicsCutter
{
	public static bool ENABLE_VALIDATION = true;
	public static bool ENABLE_SLIVERS = true;
	public static bool ENABLE_SNAP_POINTS = true;
	public static bool ENABLE_SLIVER_DEBUG = false;


	public class OutputPoly
	{
		public FastValueList<Vector2> points = new FastValueList<Vector2>(32);
		public FastValueList<int> intersectionIndices = new FastValueList<int>(16);
		public bool side;

		public OutputPoly()
		{
		}

		public void Clear()
		{
			points.Clear();
			intersectionIndices.Clear();
			side = false;
		}

		public static OutputPoly Get()
		{
			return GlobalPools.outputPolys.GetObject();
		}

		public void ReturnToPool()
		{
			Clear();
			GlobalPools.outputPolys.PutObject(this);
		}
	}


	public class PolygonOutput
	{
		public FastValueList<Vector2> left = new FastValueList<Vector2>(128);
		public FastValueList<Vector2> right = new FastValueList<Vector2>(128);

		public PolygonOutput()
		{
		}

		public void Clear()
		{
			left.Clear();
			right.Clear();
		}
	}

	public class ConcavePolygonOutput
	{
		public FastList<OutputPoly> left = new FastList<OutputPoly>(8);
		public FastList<OutputPoly> right = new FastList<OutputPoly>(8);
		public FastValueList<Vector2> intersectionPoints = new FastValueList<Vector2>(16);
		public FastList<OutputPoly> rejectedAreas = new FastList<OutputPoly>(4);

		public ConcavePolygonOutput()
		{
		}

		public void Clear()
		{
			for (int i=0; i<left.Count; i++)
			{
				left[i].ReturnToPool();
			}
			for (int i=0; i<right.Count; i++)
			{
				right[i].ReturnToPool();
			}
			left.Clear();
			right.Clear();
			intersectionPoints.Clear();
			rejectedAreas.Clear();
		}
	}
	/// <summary>
	/// Shared result buffers, reused on every cut. A caller must finish with the returned output
	/// before the next CutPhysics call, because that call clears it and sends its polys back to the
	/// pool.
	/// </summary>
	private static PolygonOutput _polygonCutOutput = new PolygonOutput();
	private static ConcavePolygonOutput _concavePolygonCutOutput = new ConcavePolygonOutput();

	/// <summary>
	/// Cuts every active physics shape of the parent with one line and collects the pieces in the
	/// shared output. Solid objects get closed pieces and may get floor snap points. Non-solid
	/// objects get open chains.
	/// </summary>
	public static ConcavePolygonOutput CutPhysics(SplittableMesh parent, Vector2 cutPointOne, Vector2 cutPointTwo, Cutter.Output output)
	{
		// Read once so that every shape of this parent takes the same solid or non-solid path.
		bool solidObject = parent.solidPhysics;
		
		// storing in lastOutput in case we need the debugging info later
		_concavePolygonCutOutput.Clear();

		// generally, snap points generated should not exceed 2 for a cut (1 at top and 1 at bottom)
		// but in practice often the bottom point is not at right height :(
		// so snap only top point for now
		bool generateSnapPoints = parent.rootSplittableMesh.canPhysicsSnap && ENABLE_SNAP_POINTS;
		bool invertWinding = parent.invertWinding;

		for (int i=0; i<parent.NumActivePhysics; i++)
		{
			if (solidObject)
			{
				CutConcavePolygon(parent.GetPhysics(i), cutPointOne, cutPointTwo, solidObject, _concavePolygonCutOutput, output, parent.transform, generateSnapPoints, invertWinding);
			}
			else
			{
				CutNONSOLIDConcavePolygon(parent.GetPhysics(i), cutPointOne, cutPointTwo, solidObject, _concavePolygonCutOutput, output, parent.transform);
			}
		}


		// Validation runs after all shapes are cut, so a bad piece from any shape is dropped from
		// the left and right lists before the caller sees them.
		if (ENABLE_VALIDATION)
		{
			ValidatePolygons(_concavePolygonCutOutput.left, parent);
			ValidatePolygons(_concavePolygonCutOutput.right, parent);
		}

		return _concavePolygonCutOutput;
	}

	public static void ValidatePolygons(FastList<OutputPoly> polygonList, SplittableMesh parentMesh)
	{
		for (int i=0; i<polygonList.Count; i++)
		{
			OutputPoly poly = polygonList[i];
			if (!ValidatePoly(poly, parentMesh))
			{
				// issue found and fixed in validatePoly, nothing left to do
				polygonList.RemoveAt(i);
				// Step back so the entry that moved into the removed slot is still checked.
				i--;
				continue;
			}
		}
	}

	// returns true if valid
	// will fix itself if not valid
	public static bool ValidatePoly(OutputPoly poly, SplittableMesh parentMesh)
	{
		// if this poly has < 3 points, return it to the pool and 
		// return false to remove it from the list
		int pointCount = poly.points.Count;
		if (parentMesh.solidPhysics)
		{
			if (pointCount < 3)
			{
				Debug.LogError("Rejecting poly because it only has " + pointCount + " points");
				poly.ReturnToPool();
				return false;
			}


			// The area check runs only when the mesh opts in and the global minimum is above zero,
			// so a minimum of zero turns it off.
			if (parentMesh.validateChildPhysics)
			{
				float minimumPhysicsPolyArea = Globals.instance.minimumPhysicsPolyArea;
				if (minimumPhysicsPolyArea > 0)
				{
					float polyArea = Util.GetPolygonArea(poly.points);
					if (polyArea < minimumPhysicsPolyArea)
					{
						TransformPolyToUnsplitSpace(poly, parentMesh.xform);
						_concavePolygonCutOutput.rejectedAreas.Add(poly);
						return false;
					}
				}
			}
		}
		else
		{
			if (pointCount < 2)
			{
				Debug.LogError("Rejecting poly because it only has " + pointCount + " points");
				poly.ReturnToPool();
				return false;
			}
		}

		return true;
	}


	/// <summary>
	/// Converts the points to world space, then moves the whole piece by the offset between its
	/// centroid and that centroid's unsplit position. Every point gets the same shift, so the shape
	/// is kept.
	/// </summary>
	static void TransformPolyToUnsplitSpace(OutputPoly poly, Transform xform)
	{
		for (int i=0; i<poly.points.length; i++)
		{
			poly.points.array[i] = xform.TransformPoint(poly.points.array[i]);
		}

		Vector3 centroid = Util.CalculateCentroid(poly.points);
		Vector3 unsplitCentroid = GameController.instance.splitManager.GetUnsplitPosition(centroid);
		Vector2 diff = unsplitCentroid - centroid;

		for (int i=0; i<poly.points.length; i++)
		{
			poly.points.array[i] += diff;
		}
	}

	//cuts a closed mesh
	public static void CutPolygon(IList<Vector2> points, Vector2 cutPointOne, Vector2 cutPointTwo, bool solidObject, PolygonOutput output)
	{
		FastValueList<Vector2> leftOutput = output.left;
		FastValueList<Vector2> rightOutput = output.right;

		Vector2 intersection = new Vector2();

		// Begins with the last point so the closing edge, last to first, is tested too.
		Vector2 prev = points[points.Count - 1];
		bool prevSide = Cutter.GetSide (cutPointOne, cutPointTwo, prev);
		for (int i =0; i< points.Count; i++)
		{
			Vector2 curr = points[i];
			bool currSide = Cutter.GetSide(cutPointOne, cutPointTwo, curr);
			if (currSide != prevSide) //we intersect another point.
			{
				if (Util.IntersectLineSegmentsV2(prev, curr, cutPointOne, cutPointTwo, ref intersection))
				{
					leftOutput.Add(intersection);
					rightOutput.Add(intersection);
				}
				else
				{
					Debug.LogError("Did not intersect for some reason!");
				}
			}
			if (currSide)
			{
				rightOutput.Add(curr);
			}
			else
			{
				leftOutput.Add(curr);
			}

			prev = curr;
			prevSide = currSide;
		}

		if (solidObject)
		{
			// Closes only when the first and last points differ, so an already closed chain is not
			// given a duplicate point.
			if (leftOutput.Count > 0 && leftOutput[0] != leftOutput[leftOutput.Count - 1])
			{
				leftOutput.Add(leftOutput[0]); //add the first point to close the poly.
			}
			if (rightOutput.Count > 0 && rightOutput[0] != rightOutput[rightOutput.Count-1])
			{
				rightOutput.Add(rightOutput[0]); //add the first point to close the poly.
			}
		}
	}

	private static FastList<OutputPoly> outputPolygons = new FastList<OutputPoly>(16);
	private static FastValueList<Vector2> intersections = new FastValueList<Vector2>(16);
	private static FastList<PhysicsCutter.OutputPoly> pendingCrossbacks = new FastList<PhysicsCutter.OutputPoly>(16);
	// cuts a closed concave mesh into N closed pieces, where N >= 2
	// does NOT yet cleanly cut wholly beyond the cut planes
	public static void CutConcavePolygon(IList<Vector2> points, Vector2 cutPointOne, Vector2 cutPointTwo, bool solidObject, ConcavePolygonOutput output, Cutter.Output cutterOutput, Transform xform, bool generateSnapPoints=false, bool invertWinding=false)
	{
		outputPolygons.Clear();
		intersections.Clear();
		pendingCrossbacks.Clear();

		Vector2 intersectionPt = new Vector2();

		// find all intersection points ahead of time because we 
		// dont yet know if the object is facing the right way
		// so do not know whether to start out on one side or the other
		Vector2 prev = points[points.Count-1];
		for (int i=0; i<points.Count; i++)
		{
			Vector2 curr = points[i];

			if (Util.IntersectLineSegmentsV2Double(prev, curr, cutPointOne, cutPointTwo, ref intersectionPt))
			{
				intersections.Add(intersectionPt);
				// One slot per crossing. After sorting, crossings 2k and 2k+1 form a pair that
				// shares slot k (see GetPairPoint), so the entries past the halfway point are
				// never used.
				pendingCrossbacks.Add(null);
			}


			prev = curr;
		}
		// A line through a closed outline has to go in and out, so an odd count means the cut ends
		// inside the shape or touches a vertex.
		if (intersections.Count % 2 == 1)
		{
			Debug.Log("Uneven number of intersections !! SOLID cutter falling back on NONSOLID.");
			CutNONSOLIDConcavePolygon(points, cutPointOne, cutPointTwo, false, output, cutterOutput, xform);
			return;
		}


		// NOTE: insertion sort works well given that most lists are small to very small ~ 8
		Util.InsertionSortIntersections(intersections);

		OutputPoly currentPoly = OutputPoly.Get();
		outputPolygons.Add(currentPoly);

		// The first piece takes the side of point 0. Every crossing after that flips the side.
		bool currentSide = currentPoly.side = Cutter.GetSide(cutPointOne, cutPointTwo, points[0]);
		for (int i=0; i<points.Count; i++)
		{
			Vector2 currPt = points[i];

			// start with the current point
			currentPoly.points.Add(currPt);
			
			//we only work with seg - seg intersection, not infinite ray intersecitons
			Vector2 nextPt = points[(i+1)%points.Count];
			if (Util.IntersectLineSegmentsV2Double(currPt, nextPt, cutPointOne, cutPointTwo, ref intersectionPt))
			{
				// end the poly at this intersection point
				currentPoly.points.Add(intersectionPt);


				// find the other side of this intersection
				int pairIntersectionIndex = -1;
				Vector2 pairPoint = GetPairPoint(intersectionPt, intersections, out pairIntersectionIndex);
				currentPoly.points.Add(pairPoint);

				// Records where the intersection and pair-point pair begins, so sliver handling
				// can find points j and j+1.
				currentPoly.intersectionIndices.Add(currentPoly.points.Count - 2);


				// If the paired crossing already opened a piece, this crossing closes the loop, so
				// the walk carries on in that earlier piece instead of starting a new one.
				if (pendingCrossbacks[pairIntersectionIndex] != null)
				{
					currentPoly = pendingCrossbacks[pairIntersectionIndex];
					currentSide = currentPoly.side;
				}
				else
				{
					pendingCrossbacks[pairIntersectionIndex] = currentPoly;

					// generate a new poly and add the contining segment from the other side
					currentPoly = OutputPoly.Get();
					currentPoly.side = !currentSide;
					outputPolygons.Add(currentPoly);

					// add the intersection point on the edge of this new poly
					currentPoly.points.Add(intersectionPt);

					currentSide = !currentSide;
				}

				// A snap point is made only where the edge being crossed counts as floor, and it
				// is stored in world space.
				if (generateSnapPoints && IsFloorSegment(currPt, nextPt, invertWinding))
				{
					Vector3 snapPt = xform.TransformPoint(intersectionPt);

					// storing snap points on the cutter, which is part of freeform/GameController
					// this way they will be accesible by both freeform and the Splitter (prefab/parent of MovingBlockWall)

					cutterOutput.snapPoints.Add(snapPt);

					DebugUtil.DebugDrawCircle(snapPt, 0.5f, Color.yellow, 5, false);
					Debug.Log("snap point " + snapPt);
				}
			}
		}

		for (int i=0; i<outputPolygons.Count; i++)
		{
			OutputPoly poly = outputPolygons[i];
			
			// Pieces are added to the output here, before sliver handling changes their points.
			// The same objects are edited in place afterwards.
			FastList<OutputPoly> polyOutput = poly.side ? output.right : output.left;
			polyOutput.Add(poly);
			
			if (Globals.instance.enableSliverElimination && ENABLE_SLIVERS)
			{
				// loop partially to stop when we still need some points
				for (int k=0; k<poly.intersectionIndices.Count; k++)
				{
					int j = poly.intersectionIndices[k];
					Vector2 intersection = poly.points[j];
					Vector2 pairPoint = poly.points[j+1];

					// find points around them
					int beforeIndx = j > 0 ? j - 1 : poly.points.Count - 1;
					// When the pair point is the last point, the next point wraps to 1, not 0.
					// This is based on point 0 being repeated at the end of a closed piece.
					int afterIndx = j+2 == poly.points.Count ? 1 : (j+2)%poly.points.Count;

					Vector2 beforePt = poly.points[beforeIndx];
					Vector2 afterPt = poly.points[afterIndx];

					TryEliminateSliver(beforePt, intersection, pairPoint, poly, j, xform);
					TryEliminateSliver(afterPt, pairPoint, intersection, poly, j+1, xform);

					if (ENABLE_SLIVER_DEBUG)
						Debug.DrawLine(xform.TransformPoint(intersection), xform.TransformPoint(beforePt), Color.blue, 2f);

					if (ENABLE_SLIVER_DEBUG)
						Debug.DrawLine(xform.TransformPoint(pairPoint), xform.TransformPoint(afterPt), Color.green, 2f);
				}
			}
		}
	}

	/// <summary>
	/// Counts an edge as floor when it runs left to right in winding order (reversed for inverted
	/// winding) and its slope is under 30 degrees. |dir.y| &lt; 0.5 is sin 30°.
	/// </summary>
	public static bool IsFloorSegment(Vector2 ptOne, Vector2 ptTwo, bool invertWinding)
	{
		// dumb assumption - angle from horizontal
		Vector2 diff;
		if (invertWinding)
		{
			diff = (ptOne - ptTwo).normalized;
		}
		else
		{
			diff = (ptTwo - ptOne).normalized;
		}


		// if pt two is to the right of pt one, then it is going in the right direction to 
		// possibly be floor (rather than ceiling)
		bool floor = diff.x > 0;

		// if x is much bigger than y, then its horizontal-ish :/ cool atan2 people
		bool horizontal = Mathf.Abs(diff.y) < 0.5f;

		return floor && horizontal;
	}

	/// <summary>
	/// When the edge into a cut point makes a sharp angle with the cut edge and its far end lies
	/// close to the cut, the thin wedge is cut off. The wedge goes to rejectedAreas, and the cut
	/// point moves onto the cut edge.
	/// </summary>
	static void TryEliminateSliver(Vector2 currPt, Vector2 intersection, 
		Vector2 pairPoint, OutputPoly currentPoly, int fixPtIndex, Transform xform)
	{
		// do not do any nonsense for T splits
		if (currentPoly.points.Count < 5)
		{
			return;
		}

		float angleToFix = Globals.instance.colliderSliverEliminationAngle;
		float distFromIntersectionToFix = Globals.instance.colliderSliverMaxDistFromIntersection;

		// This is the cosine of the angle between the two edges, not an angle. A larger value
		// means a narrower wedge, so the test uses >=. For example, 0.95 is about 18 degrees.
		float angleOfSlice = Vector2.Dot((currPt - intersection).normalized, (pairPoint - intersection).normalized);

		if (ENABLE_SLIVER_DEBUG)
			Debug.Log("angleOfSlice " + angleOfSlice, xform);

		if (angleOfSlice >= angleToFix)
		{
			float dist = LineSegment.MinimumDistanceToLineSegment(intersection, pairPoint, currPt);

			// need the actual source point too
			Vector2 sourceToEliminate = currPt - LineSegment.DirectionToLineSegment(intersection, pairPoint, currPt) * dist;

			// only eliminate for colliders that are close to their intersection
			if (dist < distFromIntersectionToFix)
			{
				// passed the check, eliminate the point
				if (ENABLE_SLIVER_DEBUG)
					Debug.LogWarning("PASSED seg dist check. eliminating collider sliver.", xform);

				// for the lines that go through the cracks of the rock, not into it
				// eliminating those does not do a proper fix. 
				float xSquish = Mathf.Abs((intersection-currPt).normalized.y);
				// Edges under 30 degrees from horizontal are left alone, because moving the point
				// would not remove a true sliver there.
				if (xSquish < 0.5f)
				{
					return;
				}


				//for debugging only
				if (ENABLE_SLIVER_DEBUG)
					DebugUtil.DebugDrawCircle(xform.TransformPoint(currentPoly.points[fixPtIndex]), 0.1f, Color.magenta, 2, false);
				if (ENABLE_SLIVER_DEBUG)
					DebugUtil.DebugDrawCircle(xform.TransformPoint(sourceToEliminate), 0.04f, Color.magenta, 2, false);
				if (ENABLE_SLIVER_DEBUG)
					Debug.DrawLine(xform.TransformPoint(currentPoly.points[fixPtIndex]), xform.TransformPoint(sourceToEliminate), Color.magenta, 2, false);

				// instead of eliminating, give the eliminated portion back to the user
				// and cut it from the current output poly
				OutputPoly rejectedPart = OutputPoly.Get();
				rejectedPart.points.Add(sourceToEliminate);
				rejectedPart.points.Add(currPt);
				rejectedPart.points.Add(currentPoly.points[fixPtIndex]);

				// for now we validate now, at the cutter level
				// this lets us convert it to unsplit space now
				// we can think about better ways to fix it later
				TransformPolyToUnsplitSpace(rejectedPart, xform);

				// call it a "sliver" if it is too small relative to the rock size
				_concavePolygonCutOutput.rejectedAreas.Add(rejectedPart);
				
				// move the current point over to the cut side
				currentPoly.points[fixPtIndex] = sourceToEliminate;
			}
			else
			{
				if (ENABLE_SLIVER_DEBUG)
					Debug.Log("failed seg dist check", xform);
			}
		}
	}

	//cuts a closed mesh
	public static void CutNONSOLIDConcavePolygon(IList<Vector2> points, Vector2 cutPointOne, Vector2 cutPointTwo, bool solidObject, ConcavePolygonOutput output, Cutter.Output cutterOutput, Transform xform)
	{
		// its possible this non solid cut is the "wrong" direction for the winding

		List<OutputPoly> outputPolygons = new List<OutputPoly>();
		Vector2 intersectionPt = new Vector2();

		OutputPoly currentPoly = OutputPoly.Get();
		outputPolygons.Add(currentPoly);

		// As in the solid path, the side flips at each crossing. It is not read again per point.
		bool currentSide = Cutter.GetSide(cutPointOne, cutPointTwo, points[0]);

		currentPoly.side = currentSide;

		for (int i =0; i< points.Count-1; i++)
		{
			Vector2 currPoint = points[i];
			Vector2 nextPoint = points[i+1];

			currentPoly.points.Add(currPoint);

			if (Util.IntersectLineSegmentsV2(currPoint, nextPoint, cutPointOne, cutPointTwo, ref intersectionPt))
			{
				currentPoly.points.Add(intersectionPt);
				output.intersectionPoints.Add(intersectionPt);

				currentPoly = OutputPoly.Get();
				currentPoly.side = !currentSide;

				outputPolygons.Add(currentPoly);

				currentPoly.points.Add(intersectionPt);
				currentSide = !currentSide;
			}
		}

		// add the closing point, it will not get added on the "<" loop
		currentPoly.points.Add(points[points.Count-1]);

		foreach (OutputPoly poly in outputPolygons)
		{
			FastList<OutputPoly> polyOutput = poly.side ? output.right : output.left;
			polyOutput.Add(poly);
		}
	}
	
	// insertion sorts in order to be able to traverse the intersection points
	// in editor space - from bottom to top
	public static int IntersectionSorter(Vector2 a, Vector2 b)
	{
		//invert the Y axis because we want the bottom point first

		float diff = b.y - a.y;

		// if the Y is shared, do a X check in case the line is vertical and that is how the cut orientation matters
		// could also happen if the points are absolutely the same, but if we dont 
		// attep a different orientation, it could remain unsorted, and cutting will fail
		if (diff == 0)
		{
			diff = b.x - a.x;
		}

		if (diff < 0)
		{
			return -1;
		}
		if (diff > 0)
		{
			return 1;
		}
		return 0;
	}

	/// <summary>
	/// The crossing is found by exact equality. This works because both lists get their crossings
	/// from the same double intersection routine on the same edges. If nothing matches, the method
	/// returns -1 and the point itself.
	/// </summary>
	private static Vector2 GetPairPoint(Vector2 point, FastValueList<Vector2> intersections, out int intersectionIndex)
	{
		for (int i = 0; i < intersections.length; i++)
		{
			if (point == intersections.array[i])
			{
				// Pairs (0,1), (2,3) and so on share slot i/2. Integer division already floors, so
				// i = 5 gives slot 2 and partner 4.
				intersectionIndex = Mathf.FloorToInt(i / 2);
				return intersections.array[i % 2 == 0 ? i + 1 : i - 1];
			}
		}

		// not likely to happen
		intersectionIndex = -1;
		return point;
	}
}
