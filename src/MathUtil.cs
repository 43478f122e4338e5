using System.Collections.Generic;
using UnityEngine;

public static class MathUtil {
	// NaN or infinite values become 0, so a broken SmoothDamp velocity cannot spread.
	public static float FixVelo (float v) {
		return float.IsNaN(v) || float.IsInfinity(v) ? 0f : v;
	}

	public static Vector2 FixVelo (Vector2 v) {
		return new Vector2(FixVelo(v.x), FixVelo(v.y));
	}

	public static Vector3 FixVelo (Vector3 v) {
		return new Vector3(FixVelo(v.x), FixVelo(v.y), FixVelo(v.z));
	}

	public static float RandomSign () {
		return Random.value < 0.5f ? -1f : 1f;
	}

	// Even-odd rule over the closed outline of every point in the array.
	public static bool PointInPolygon2D (Vector2[] poly, Vector2 p) {
		bool inside = false;
		for(int i = 0, j = poly.Length - 1; i < poly.Length; j = i++) {
			if((poly[i].y > p.y) != (poly[j].y > p.y) &&
				p.x < (poly[j].x - poly[i].x) * (p.y - poly[i].y) / (poly[j].y - poly[i].y) + poly[i].x) {
				inside = !inside;
			}
		}
		return inside;
	}

	public static Vector2 ClosestPointToPolygon2D (List<Vector2> poly, Vector2 p) {
		Vector2 best = p;
		float bestDist = float.MaxValue;
		for(int i = 0, j = poly.Count - 1; i < poly.Count; j = i++) {
			Vector2 c = LineSegment.ClosestPointOnLineSegment(poly[j], poly[i], p);
			float d = (c - p).sqrMagnitude;
			if(d < bestDist) {
				bestDist = d;
				best = c;
			}
		}
		return best;
	}

	public static Vector2 GetClosestPointOnLine (Vector2 a, Vector2 b, Vector2 p, bool clampToSegment) {
		if(clampToSegment) return LineSegment.ClosestPointOnLineSegment(a, b, p);
		return new LineSegment(a, b).GetClosestPointOnLine(p);
	}

	// Where the ray from point along dir leaves the rectangle the camera sees on the z = 0 plane.
	public static Vector2 GetViewportIntersectionPoint (Vector2 point, Vector2 dir, Camera cam) {
		float depth = -cam.transform.position.z;
		Vector2 min = cam.ViewportToWorldPoint(new Vector3(0f, 0f, depth));
		Vector2 max = cam.ViewportToWorldPoint(new Vector3(1f, 1f, depth));
		float t = float.MaxValue;
		if(dir.x != 0f) t = Mathf.Min(t, ((dir.x > 0f ? max.x : min.x) - point.x) / dir.x);
		if(dir.y != 0f) t = Mathf.Min(t, ((dir.y > 0f ? max.y : min.y) - point.y) / dir.y);
		return t == float.MaxValue ? point : point + dir * t;
	}
}
