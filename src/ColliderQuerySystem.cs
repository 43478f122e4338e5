/*
 * Answers whether a point or circle lands on solid physics geometry of splittable meshes. Start
 * bakes PolygonCollider2D paths for valid meshes that cannot change position, and keeps raw point
 * arrays for movable and dynamic meshes. Queries ask Physics2D first, then test the stored dynamic
 * polygons, and finally veto points inside any split's rejected physics areas. The split variants
 * first map the point to its unsplit position.
 */
using UnityEngine;
using System.Collections.Generic;

public class ColliderQuerySystem : MonoBehaviour {
	private int numResults;
	/// <summary>
	/// Shared by every instance; the NonAlloc queries write at most 16 hits here, and only the
	/// returned count is used.
	/// </summary>
	private static Collider2D[] colliderResults = new Collider2D[16];

	public SplitManager splitManager;
	public LayerMask queryLayerMask;
	public LayerMask colliderLayerMask;
	public bool newObjectPerCollider;
	public Transform testPoint;
	public Transform testSplitPoint;
	public CircleCollider2D testCircle;

	public bool debugDrawDynamics;
	public bool debugDrawRejectedPhysics;
	public bool debugDrawQueries;
	public bool debugDrawColliders;

	private List<PolygonCollider2D> colliders = new List<PolygonCollider2D>(8);

	public bool testPhysicsRejects = true;
	
	private List<DynamicPoly> dynamicPolys = new List<DynamicPoly>();

	private class DynamicPoly {
		public Vector2[] points;
		public Vector2[] transformedPoints;
		public SplittableMesh splittableMesh;
	}

	public bool IsValid(SplittableMesh m) {
		
		// Shift binds tighter than AND, so a mesh on layer 8 gives 1 << 8 = 256, which is nonzero
		// only when the mask includes layer 8.
		bool hasValidCollider = (1 << m.gameObject.layer & colliderLayerMask.value) > 0;

		return (m.hasPhysics && m.solidPhysics && hasValidCollider);
	}
	
	void Start() {
		FastList<SplittableMesh> meshes = SplittableMesh.meshList;
		for (int i = 0; i < meshes.length; i++) {
			SplittableMesh sm = meshes[i];

			if (IsValid(sm)) {
				// A baked collider would not follow a moving mesh, so its polygons are kept raw
				// and re-transformed on every query.
				if (sm.canChangePosition) {
					for (int p = 0; p < sm.NumPhysics; p++) {
						AddDynamicPolygon(sm.GetPhysicsRaw(p), sm);
					}
				} else {
					for (int p = 0; p < sm.NumPhysics; p++) {
						var gameObj = gameObject;
			
						if (newObjectPerCollider) {
							gameObj = new GameObject(sm.gameObject.name + "_" + p);
							gameObj.layer = gameObject.layer;
							gameObj.transform.parent = this.transform;
						}				
				
						PolygonCollider2D col = gameObj.AddComponent<PolygonCollider2D>();

						var path = sm.GetPhysicsRaw(p);

						for (int j = 0; j < path.Length; j++) {
							// Points are converted through the mesh transform into world space
							// before becoming the collider path.
							path[j] = (Vector2)sm.xform.TransformPoint(path[j]);
						}

						col.SetPath(0, path);
					
						colliders.Add(col);
					}
				}
			}
		}

		foreach (SplittableMesh sm in SplittableMesh.dynamicMeshList) {
			if (IsValid(sm)) {
				for (int p = 0; p < sm.NumPhysics; p++) {
					AddDynamicPolygon(sm.GetPhysicsRaw(p), sm);
				}
			}
		}
	}

	void AddDynamicPolygon(Vector2[] points, SplittableMesh splittableMesh) {

		DynamicPoly poly = new DynamicPoly();
		poly.points = points;
		poly.transformedPoints = new Vector2[points.Length];
		poly.splittableMesh = splittableMesh;

		dynamicPolys.Add(poly);
	}
		
	bool CheckDynamics(Vector3 pt) {
		for (int i = 0; i < dynamicPolys.Count; i++) {
			DynamicPoly poly = dynamicPolys[i];

			TransformDynamicPoints(poly);

			// Stops at the first containing polygon, so later polygons are not transformed on that
			// query.
			if (MathUtil.PointInPolygon2D(poly.transformedPoints, pt)) {
				return true;
			}
		}

		return false;
	}

	void TransformDynamicPoints(DynamicPoly poly) {
		var meshTransform = poly.splittableMesh.xform;

		var position = meshTransform.position;

		// The transform is moved to the unsplit position so the points match unsplit query
		// coordinates, then restored so the mesh keeps its real position.
		meshTransform.position = poly.splittableMesh.UnsplitPosition;

		for (int j = 0; j < poly.points.Length; j++) {
			poly.transformedPoints[j] = meshTransform.TransformPoint(poly.points[j]);
		}

		meshTransform.position = position;
	}

	bool CheckPhysicsRejects(Vector2 pt) {
		// With the test disabled, every point passes this check.
		if (!testPhysicsRejects)
			return true;

		for (int i = 0; i < splitManager.NumSplits; i++) {
			SplitData sd = splitManager.GetSplit(i);

			foreach (var poly in sd.cutOutput.rejectedPhysicsAreas) {
				if (MathUtil.PointInPolygon2D(poly.points.array, pt)) {
					return false;
				}
			}
		}

		return true;
	}
	
	public bool QuerySplitPoint(Vector3 point) {
		var unsplit = splitManager.GetUnsplitPosition(point);
		return QueryPoint(unsplit);
	}	
	
	public bool QueryPoint(Vector3 point) {
		if (debugDrawQueries)
			DebugUtil.DebugDrawCircle(point, 0.1f, Color.yellow);

		numResults = Physics2D.OverlapPointNonAlloc(point, colliderResults, queryLayerMask.value);

		// CheckDynamics runs only when no collider was hit; either hit counts, but a rejected area
		// overrides both.
		return ((numResults > 0 || CheckDynamics(point)) && CheckPhysicsRejects(point));
	}

	public bool QuerySplitCircle(Vector3 point, float radius) {
		var unsplit = splitManager.GetUnsplitPosition(point);
		return QueryCircle(unsplit, radius);
	}	
	
	public bool QueryCircle(Vector3 point, float radius) {
		if (debugDrawQueries)
			DebugUtil.DebugDrawCircle(point, radius, Color.yellow);

		numResults = Physics2D.OverlapCircleNonAlloc(point, radius, colliderResults, queryLayerMask.value);
		
		// The dynamic and rejected-area checks test only the center, ignoring the radius.
		return ((numResults > 0 || CheckDynamics(point)) && CheckPhysicsRejects(point));
	}
		

}
