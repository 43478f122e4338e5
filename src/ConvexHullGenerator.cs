using System.Collections.Generic;
using UnityEngine;

// Andrew's monotone chain algorithm.  It's described here:
// http://en.wikibooks.org/wiki/Algorithm_Implementation/Geometry/Convex_hull/Monotone_chain
// O(n log n), uses the sort provided by the list APIs.
public class ConvexHullGenerator
{
	private static Vector2[] pointBuffer = new Vector2[1024];
	private static List<Vector2> meshVertexList = new List<Vector2>(1024);

	public static void Compute(List<Vector2> points, List<Vector2> outputList) {
		// Lower hull grows upward from the buffer midpoint, upper hull downward from it, so the
		// buffer is grown to hold every point on either side.
		if (pointBuffer.Length < points.Count * 2) pointBuffer = new Vector2[points.Count * 2];
		int pointBufferHalfLen = pointBuffer.Length/2; 
		int bufferStart = pointBufferHalfLen;
		int k = pointBufferHalfLen;

		// Sorts the caller's list in place by x, then y.
		points.Sort(delegate(Vector2 a, Vector2 b) {
			return (a.x == b.x) ? a.y.CompareTo(b.y) : a.x.CompareTo(b.x);
		});

		int bottomLength = 0;
		int upperLength = 0;

		// Walks from largest x to smallest, building both chains in one pass.
		for (int i = points.Count - 1;i >= 0;i--) {
			Vector2 p = points[i];

			while (bottomLength >= 2 && V2Cross(pointBuffer[k - 1] - pointBuffer[k - 2], p - pointBuffer[k - 1]) >= 0) {
				k--;
				bottomLength--;
			}

			pointBuffer[k++] = p;
			bottomLength++;

			while (upperLength >= 2 && V2Cross(pointBuffer[bufferStart] - pointBuffer[bufferStart + 1], p - pointBuffer[bufferStart] ) <= 0) {
				bufferStart++;
				upperLength--;
			}

			// The first point is already at bufferStart from the lower chain, so it is not written
			// twice.
			if (upperLength != 0)
				pointBuffer[--bufferStart] = p;
			
			upperLength++;
		}

		// Drops the last lower point, which duplicates the start of the upper chain.
		k--;
		for (int i = bufferStart; i < k; i++) {
			outputList.Add(pointBuffer[i]);
		}
	}


	public static void Compute(Mesh mesh, List<Vector2> extraPoints, List<Vector2> outputList) {
		Vector3[] meshVertices = mesh.vertices;

		for (int i = 0; i < meshVertices.Length; i++)
			meshVertexList.Add(meshVertices[i]);
					
		// The shared list is cleared after use, so calls must not overlap.
		if(extraPoints != null) meshVertexList.AddRange(extraPoints);

		Compute(meshVertexList, outputList);

		meshVertexList.Clear();
	}
	
	public static float V2Cross(Vector2 v0, Vector2 v1) {
		return v0.x * v1.y - v0.y * v1.x;
	}
}
