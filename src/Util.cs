/*
 * The segment tests solve a1 + t·r = b1 + u·s and accept a hit only when t and u are both within
 * 0..1. Parallel segments count as no hit. The polygon helpers take a shoelace sum over the used
 * length of a FastValueList, closing the loop from the last point back to the first.
 */
using UnityEngine;

/// <summary>
/// Geometry helpers for cutting. Segment tests include their end points.
/// </summary>
public static class Util {
	// Unit perpendicular of end - start, pointing to the line's true side.
	public static Vector2 GetTangent (Vector2 start, Vector2 end) {
		// Rotates the direction 90 degrees counter-clockwise: start (0,0) and end (2,0) give
		// (0,1).
		Vector2 d = (end - start).normalized;
		return new Vector2(-d.y, d.x);
	}

	public static bool IntersectLineSegmentsV2 (Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2, ref Vector2 hit) {
		Vector2 r = a2 - a1;
		Vector2 s = b2 - b1;
		// This is the cross product of the two directions, so zero means the segments are
		// parallel.
		float denom = r.x * s.y - r.y * s.x;
		if(denom == 0f) return false;
		Vector2 q = b1 - a1;
		// Example: a runs from (0,0) to (2,0) and b from (1,-1) to (1,1). Then denom is 4, t and u
		// are both 0.5, and hit is (1,0).
		float t = (q.x * s.y - q.y * s.x) / denom;
		float u = (q.x * r.y - q.y * r.x) / denom;
		if(t < 0f || t > 1f || u < 0f || u > 1f) return false;
		hit = a1 + r * t;
		return true;
	}

	public static bool IntersectLineSegmentsV2 (Vector3 a1, Vector3 a2, Vector2 b1, Vector2 b2, out Vector2 hit) {
		// Drops z from the first segment and sets hit to zero, so it has a value even on a miss.
		hit = Vector2.zero;
		return IntersectLineSegmentsV2((Vector2)a1, (Vector2)a2, b1, b2, ref hit);
	}

	// Same test in double precision; equal inputs always give equal results.
	public static bool IntersectLineSegmentsV2Double (Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2, ref Vector2 hit) {
		double rx = (double)a2.x - a1.x, ry = (double)a2.y - a1.y;
		double sx = (double)b2.x - b1.x, sy = (double)b2.y - b1.y;
		double denom = rx * sy - ry * sx;
		if(denom == 0.0) return false;
		double qx = (double)b1.x - a1.x, qy = (double)b1.y - a1.y;
		double t = (qx * sy - qy * sx) / denom;
		double u = (qx * ry - qy * rx) / denom;
		if(t < 0.0 || t > 1.0 || u < 0.0 || u > 1.0) return false;
		hit = new Vector2((float)(a1.x + rx * t), (float)(a1.y + ry * t));
		return true;
	}

	public static bool IntersectLineSegments (Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2, ref Vector3 hit) {
		Vector2 p = Vector2.zero;
		if(!IntersectLineSegmentsV2(a1, a2, b1, b2, ref p)) return false;
		hit = p;
		return true;
	}

	public static void InsertionSortIntersections (FastValueList<Vector2> pts) {
		Vector2[] a = pts.array;
		for(int i = 1; i < pts.length; i++) {
			Vector2 key = a[i];
			int j = i - 1;
			// Only a strictly greater key shifts, so equal intersections keep their order.
			while(j >= 0 && PhysicsCutter.IntersectionSorter(a[j], key) > 0) {
				a[j + 1] = a[j];
				j--;
			}
			a[j + 1] = key;
		}
	}

	public static float GetPolygonArea (FastValueList<Vector2> pts) {
		return Mathf.Abs(SignedArea(pts.array, pts.length));
	}

	// Area-weighted centroid; a polygon without area falls back to the mean of its points.
	public static Vector2 CalculateCentroid (FastValueList<Vector2> pts) {
		Vector2[] a = pts.array;
		int n = pts.length;
		float area = SignedArea(a, n);
		Vector2 c = Vector2.zero;
		if(area == 0f) {
			for(int i = 0; i < n; i++) c += a[i];
			return n > 0 ? c / n : c;
		}
		for(int i = 0; i < n; i++) {
			Vector2 p = a[i], q = a[(i + 1) % n];
			float cross = p.x * q.y - q.x * p.y;
			c += (p + q) * cross;
		}
		// Example: the unit square (0,0),(1,0),(1,1),(0,1) sums to (3,3) with area 1, giving
		// (0.5,0.5). Either winding gives the same point.
		return c / (6f * area);
	}

	static float SignedArea (Vector2[] a, int n) {
		float sum = 0f;
		for(int i = 0; i < n; i++) {
			Vector2 p = a[i], q = a[(i + 1) % n];
			sum += p.x * q.y - q.x * p.y;
		}
		// Positive for counter-clockwise points and negative for clockwise ones.
		return sum * 0.5f;
	}
}
