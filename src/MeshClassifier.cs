using System.Collections.Generic;
using UnityEngine;
using Unity.IL2CPP.CompilerServices;

/// <summary>
/// Null checks are turned off for IL2CPP builds, so a null argument here is not caught by the
/// generated checks.
/// </summary>
[Il2CppSetOption(Option.NullChecks, false)]
public class MeshClassifier
{

	/// <summary>
	/// Classify a mesh per line as to whether it's completely below, completely above, or touching the line.
	/// </summary>
	public static void ClassifyMesh(SplittableMesh mesh, LineSegment line, MeshClassifier.Output output)
	{
		Plane plane = line.CreatePlane();
		
		// Bounding-circle test first: only a mesh whose circle crosses the cut plane goes to the
		// costlier per-point test.
		float distance = plane.GetDistanceToPoint(mesh.xform.TransformPoint(mesh.boundingCircleCenter));
		float radius = mesh.boundingCircleRadius;
		
		if(Mathf.Abs(distance) < radius)
		{
			Vector2 localStart = mesh.xform.InverseTransformPoint(line.start);
			Vector2 localEnd = mesh.xform.InverseTransformPoint(line.end);
			// FOR THESE TESTS:
			//		Think of the line going in a DOWN direction
			//		It's aligned with the world-- it goes 'forwards' for X axis and 'up' for Y axis, per the built-in functions.
			if(mesh.convexHull != null ? MeshClassifier.ConvexHullTest(mesh.convexHull, localStart, localEnd) : MeshClassifier.FullMeshTest(mesh, localStart, localEnd))
			{
				output.intersectionList.Add(mesh);
				return;
			}
		}
		
		// A mesh with no points across the line goes by the sign of its circle centre's distance:
		// negative is left, zero or positive is right.
		if(distance < 0f)
			output.leftList.Add(mesh);
		else
			output.rightList.Add(mesh);
	}

	/// <summary>
	/// Classify an area per line as to whether it's above, below, or across the line.
	/// </summary>
	public static void ClassifyArea(BaseArea.SubArea area, SplitData splitData, MeshClassifier.BaseOutput<BaseArea.SubArea> output)
	{
		LineSegment line = splitData.GetLineAtZ(area.xform.position.z);
		Plane plane = line.CreatePlane();
		
		// The area's offset moves both the circle centre here and the line endpoints below, so
		// both are in the same local frame as area.points.
		float distance = plane.GetDistanceToPoint(area.xform.TransformPoint(area.boundingCircleCenter + (Vector2)area.offset));
		float radius = area.boundingCircleRadius;
		
		if(Mathf.Abs(distance) < radius)
		{
			Vector2 localStart = area.xform.InverseTransformPoint(line.start) - (Vector3)area.offset;
			Vector2 localEnd = area.xform.InverseTransformPoint(line.end) - (Vector3)area.offset;
			// FOR THESE TESTS:
			//		Think of the line going in a DOWN direction
			//		It's aligned with the world-- it goes 'forwards' for X axis and 'up' for Y axis, per the built-in functions.
			if(MeshClassifier.ConvexHullTest(area.points, localStart, localEnd))
			{
				output.intersectionList.Add(area);
				return;
			}
		}
		
		if(distance < 0f)
			output.leftList.Add(area);
		else
			output.rightList.Add(area);
	}

	/// <summary>
	/// True as soon as points lie on both sides of the infinite line through start and end; with
	/// fewer than two points it is always false.
	/// </summary>
	public static bool ConvexHullTest(List<Vector2> points, Vector2 localStart, Vector2 localEnd)
	{
		numHullTests++;

		float cross_x = localEnd.x - localStart.x;
		float cross_y = localEnd.y - localStart.y;
		float base_x = localStart.x;
		float base_y = localStart.y;

		bool foundLeft = false;
		bool foundRight = false;

		for (int i = 0; i < points.Count; i++)
		{
			Vector2 point = points[i];

			// Check if this vert is left or right to the line
			if(cross_x * (point.y - base_y) - cross_y * (point.x - base_x) > 0f)
			{
				foundRight = true;
				if(foundLeft)
					return true;
			}
			else
			{
				foundLeft = true;
				if(foundRight)
					return true;
			}
		}

		return false;
	}
	
	/// <returns>True if the line intersects the mesh, false otherwise.</returns>
	public static bool FullMeshTest(SplittableMesh mesh, Vector2 localStart, Vector2 localEnd)
	{
		numMeshTests++;

		float cross_x = localEnd.x - localStart.x;
		float cross_y = localEnd.y - localStart.y;
		float base_x = localStart.x;
		float base_y = localStart.y;

		bool foundLeft = false;
		bool foundRight = false;


		FastValueList<Vector3> vertices = mesh.GetCachedVertices();
		Vector3[] verts = vertices.array;

		for (int i = 0; i < vertices.length; i++)
		{
			Vector3 point = verts[i];
			
			// The sign of the 2D cross product of the line direction and (point - base) tells
			// on which side of the line the point sits: positive is 'right', otherwise 'left'.
			// As soon as points are found on both sides, the line intersects the mesh.
			
			if(cross_x * (point.y - base_y) - cross_y * (point.x - base_x) > 0f)
			{
				foundRight = true;
				if(foundLeft)
					return true;
			}
			else
			{
				foundLeft = true;
				if(foundRight)
					return true;
			}
		}
		
		// Collider polygons are tested as well, so a mesh whose collider reaches past its rendered
		// vertices is still found as crossing.
		if(mesh.NumActivePhysics > 0)
		{
			for(int i = 0; i < mesh.NumActivePhysics; i++)
			{
				List<Vector2> polyPoints = mesh.GetPhysics(i);

				for(int vertIndex = 0; vertIndex < polyPoints.Count; vertIndex++)
				{
					Vector2 polyPoint = polyPoints[vertIndex];

					if(cross_x * (polyPoint.y - base_y) - cross_y * (polyPoint.x - base_x) > 0f)
					{
						foundRight = true;
						if(foundLeft)
							return true;
					}
					else
					{
						foundLeft = true;
						if(foundRight)
							return true;
					}
				}
			}
		}
		
		// if we get through the whole shebang, and never found points on both sides, return false
		return false;
	}
	
	public static void DebugDrawAreaOutput(MeshClassifier.BaseOutput<BaseArea.SubArea> foldOutput, bool drawLeft = true, bool drawRight = true, bool drawCenter = true, bool drawIntersections = true)
	{
	}

	public class Output
	{
		public List<SplittableMesh> leftList = new List<SplittableMesh>();
		public List<SplittableMesh> intersectionList = new List<SplittableMesh>();
		public List<SplittableMesh> rightList = new List<SplittableMesh>();
		
		public void Clear()
		{
			leftList.Clear();
			intersectionList.Clear();
			rightList.Clear();
		}
		public void DebugDump()
		{
			Debug.Log("LeftList(" + leftList.Count + "):");
			foreach(SplittableMesh m in leftList)
				Debug.Log("\t" + m.name, m);
			Debug.Log("IntersectionList(" + intersectionList.Count + "):");
			foreach(SplittableMesh m in intersectionList)
				Debug.Log("\t" + m.name, m);
			Debug.Log("RightList(" + rightList.Count + "):");
			foreach(SplittableMesh m in rightList)
				Debug.Log("\t" + m.name, m);
		}
		public void DebugDraw()
		{
			// debug draw
			foreach(SplittableMesh m in leftList)
				DebugUtil.DebugDrawMesh(m.meshFilter.sharedMesh, m.transform, Color.blue);
			foreach(SplittableMesh m in intersectionList)
				DebugUtil.DebugDrawMesh(m.meshFilter.sharedMesh, m.transform, Color.red);
			foreach(SplittableMesh m in rightList)
				DebugUtil.DebugDrawMesh(m.meshFilter.sharedMesh, m.transform, Color.green);
		}
	}

	public class BaseOutput<T>
	{
		
		public List<T> leftList = new List<T>();
		public List<T> intersectionList = new List<T>();
		public List<T> rightList = new List<T>();
		
		public void Clear()
		{
			leftList.Clear();
			intersectionList.Clear();
			rightList.Clear();
		}
	}
	
	public static int numMeshTests = 0;
	public static int numHullTests = 0;
	public static int numClassifications = 0;
	public static float timeSpentClassifying = 0f;
	
	public static void ClearPerfCounters()
	{
		numHullTests = 0;
		numMeshTests = 0;
		numClassifications = 0;
		timeSpentClassifying = 0f;
	}

	public static void PrintPerfCounters()
	{
		Debug.Log(string.Format("[Classifier] Total: {0}   HullTests: {1}   MeshTests: {2}   TimeSpent: {3}ms",
			numClassifications, numHullTests, numMeshTests, timeSpentClassifying * 1000f));
	}
}
