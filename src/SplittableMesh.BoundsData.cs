/*
 * Holds a convex hull collider and an optional custom bounding circle, with its radius and center,
 * for a splittable mesh.
 */
using UnityEngine;

public class SplittableMeshBoundsData : MonoBehaviour
{
	public PolygonCollider2D convexHull;
	public bool customBoundingCircle;
	public float boundingCircleRadius;
	public Vector2 boundingCircleCenter;
}
