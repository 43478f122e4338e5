using UnityEngine;

/// <summary>
/// Checks that a ray lands on ground a critter could stand on: the surface it hits faces up and is
/// at least areaSize wide around the hit.
/// </summary>
public static class WalkableAreaSensor {
	const float maxFloorSlope = 0.5f;

	public static bool TestRayAreaWalkable (Vector2 start, Vector2 dir, float length, int layerMask, float areaSize, bool debugDraw) {
		Vector2 d = dir.normalized;
		RaycastHit2D hit = Physics2D.Raycast(start, d, length, layerMask);
		if(hit.collider == null || hit.normal.y < maxFloorSlope) {
			if(debugDraw) Debug.DrawLine(start, start + d * length, Color.red);
			return false;
		}

		// Both ends of the patch must find ground within areaSize below a point areaSize above it.
		Vector2 along = new Vector2(hit.normal.y, -hit.normal.x) * (areaSize * 0.5f);
		bool walkable = true;
		for(int side = -1; side <= 1; side += 2) {
			Vector2 probe = hit.point + along * side + hit.normal * areaSize;
			RaycastHit2D ground = Physics2D.Raycast(probe, -hit.normal, areaSize * 2f, layerMask);
			walkable &= ground.collider != null;
			if(debugDraw) Debug.DrawLine(probe, probe - hit.normal * areaSize * 2f, ground.collider != null ? Color.green : Color.red);
		}
		if(debugDraw) Debug.DrawLine(start, hit.point, walkable ? Color.green : Color.red);
		return walkable;
	}
}
