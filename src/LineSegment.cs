using UnityEngine;

/// <summary>
/// A 2D line from start to end. Its true ("right") side is where cross(end - start, p - start) > 0,
/// the same rule as Cutter.GetSide, the plane from CreatePlane and Util.GetTangent.
/// </summary>
[System.Serializable]
public struct LineSegment {
	public Vector2 start;
	public Vector2 end;

	public LineSegment (Vector2 start, Vector2 end) {
		this.start = start;
		this.end = end;
	}

	public bool GetSide (Vector2 p) {
		return Cutter.GetSide(start, end, p);
	}

	// Unsigned distance from p to the infinite line.
	public float DistanceToPoint (Vector2 p) {
		Vector2 d = end - start;
		return Mathf.Abs(d.x * (p.y - start.y) - d.y * (p.x - start.x)) / d.magnitude;
	}

	public Vector3 GetClosestPoint (Vector3 p) {
		Vector2 c = GetClosestPointOnLine(p);
		return new Vector3(c.x, c.y, p.z);
	}

	public Vector2 GetClosestPointOnLine (Vector2 p) {
		Vector2 d = end - start;
		return start + d * (Vector2.Dot(p - start, d) / d.sqrMagnitude);
	}

	public float AngleDegrees {
		get { return Mathf.Atan2(end.y - start.y, end.x - start.x) * Mathf.Rad2Deg; }
	}

	// The normal points to the true side, so GetDistanceToPoint is positive there.
	public Plane CreatePlane () {
		Vector2 t = Util.GetTangent(start, end);
		return new Plane(new Vector3(t.x, t.y, 0f), new Vector3(start.x, start.y, 0f));
	}

	public static float MinimumDistanceToLineSegment (Vector2 a, Vector2 b, Vector2 p) {
		return Vector2.Distance(p, ClosestPointOnLineSegment(a, b, p));
	}

	public static Vector2 DirectionToLineSegment (Vector2 a, Vector2 b, Vector2 p) {
		return (p - ClosestPointOnLineSegment(a, b, p)).normalized;
	}

	public static Vector2 ClosestPointOnLineSegment (Vector2 a, Vector2 b, Vector2 p) {
		Vector2 d = b - a;
		float lenSqr = d.sqrMagnitude;
		if(lenSqr == 0f) return a;
		return a + d * Mathf.Clamp01(Vector2.Dot(p - a, d) / lenSqr);
	}
}
