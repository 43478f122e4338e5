/*
 * Awake caches the components; an original reads its polygon and edge collider paths into the
 * physics lists and joins one registry chosen by isDynamic. Start moves it to the other registry
 * if isDynamic changed, and OnDestroy removes it. RefreshAdapter copies the mesh arrays for
 * cutting and computes the bounding circle, while SetGeometry points a piece at a MeshBuilder's
 * arrays instead. Pieces reuse path lists through NewPhysicsPath and colliders through
 * ApplyPhysics. UpdateShown keeps the renderer and colliders in step with enabled, IsVisible and
 * the active path count.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An object the player can cut: its rendered mesh plus the 2D physics paths of its colliders, in
/// local space. Originals register in meshList (static, cut once per split) or dynamicMeshList
/// (recut every frame by the DynamicSplitter); the Cutter's pooled pieces carry one too.
/// Disabling the component means "deactivated by a cut": the renderer and colliders are hidden.
/// </summary>
public class SplittableMesh : MonoBehaviour {
	public static FastList<SplittableMesh> meshList = new FastList<SplittableMesh>(256);
	public static FastList<SplittableMesh> dynamicMeshList = new FastList<SplittableMesh>(32);

	public Transform xform;
	public MeshFilter meshFilter;
	public MeshRenderer meshRenderer;

	public bool isDynamic;
	public bool hasPhysics;
	public bool solidPhysics = true;
	public bool invertWinding;
	public bool validateChildPhysics;
	public bool canPhysicsSnap = true;
	public bool isReflective;
	public bool lockParallaxOnSplit;
	public bool canChangePosition;
	public bool dynamicBoundingCircle;
	public bool ignoreVisuals;
	public bool hasUV2;

	/// <summary>
	/// Position before any split; the UnsplitPosition setter also moves a static mesh and resplits
	/// it.
	/// </summary>
	[System.NonSerialized] public Vector3 unsplitPosition;
	[System.NonSerialized] public SplittableMesh rootSplittableMesh;
	[System.NonSerialized] public SplitMesh splitMesh;
	/// <summary>
	/// Pieces made from this mesh; IsCut, IsVisible and WasCutBy work through them.
	/// </summary>
	[System.NonSerialized] public FastList<SplitMesh> children = new FastList<SplitMesh>(4);
	[System.NonSerialized] public MeshBuilder meshBuilder;
	[System.NonSerialized] public MovingPlatform movingPlatform;

	[System.NonSerialized] public Vector2 boundingCircleCenter;
	[System.NonSerialized] public float boundingCircleRadius;
	[System.NonSerialized] public List<Vector2> convexHull;

	// Geometry the Cutter clips: read from the MeshFilter for originals, set by the Cutter on pieces.
	[System.NonSerialized] public Vector2[] cachedUVs;
	[System.NonSerialized] public Vector2[] cachedUV2s;
	[System.NonSerialized] public Color32[] cachedColors;
	[System.NonSerialized] public int[] cachedIndices;
	[System.NonSerialized] public int cachedIndexCount;
	/// <summary>
	/// Null until RefreshAdapter or SetGeometry runs; GetCachedVertices fills it on demand.
	/// </summary>
	private FastValueList<Vector3> cachedVertices;

	/// <summary>
	/// Only the first numActivePhysics lists are in use; the others are kept for reuse.
	/// </summary>
	private List<List<Vector2>> physics = new List<List<Vector2>>();
	private int numActivePhysics;
	/// <summary>
	/// After ApplyPhysics, a piece's collider i holds path i.
	/// </summary>
	private List<Collider2D> colliders = new List<Collider2D>();
	private bool isVisible = true;
	private bool isPiece;
	private SplittableMeshBoundsData boundsData;

	void Awake () {
		xform = transform;
		if(meshFilter == null) meshFilter = GetComponent<MeshFilter>();
		if(meshRenderer == null) meshRenderer = GetComponent<MeshRenderer>();
		if(rootSplittableMesh == null) rootSplittableMesh = this;
		unsplitPosition = xform.position;
		// A SplitMesh component on the same object marks a piece.
		isPiece = GetComponent<SplitMesh>() != null;
		if(isPiece) {
			// A piece starts with its prefab's colliders unused.
			colliders.AddRange(GetComponents<Collider2D>());
			return;
		}

		// A renderer switched off in the level stays hidden.
		if(meshRenderer != null) isVisible = meshRenderer.enabled;
		boundsData = GetComponent<SplittableMeshBoundsData>();
		ReadColliders();
		(isDynamic ? dynamicMeshList : meshList).Add(this);
	}

	// Another component's Awake may have switched isDynamic after ours.
	void Start () {
		if(isPiece) return;
		if(isDynamic && meshList.Contains(this)) {
			meshList.Remove(this);
			dynamicMeshList.Add(this);
		}
		else if(!isDynamic && dynamicMeshList.Contains(this)) {
			dynamicMeshList.Remove(this);
			meshList.Add(this);
		}
		// Loads the geometry from the mesh unless something set it already.
		if(cachedVertices == null) RefreshAdapter();
	}

	void OnDestroy () {
		meshList.Remove(this);
		dynamicMeshList.Remove(this);
	}

	void OnEnable () {
		UpdateShown();
	}

	void OnDisable () {
		UpdateShown();
	}

	void UpdateShown () {
		// The renderer shows only while the component is enabled, IsVisible is true and
		// ignoreVisuals is off.
		if(meshRenderer != null) meshRenderer.enabled = enabled && isVisible && !ignoreVisuals;
		// An original keeps all its colliders on; a piece enables only as many as it has active
		// paths, so a piece with 3 colliders and 2 paths enables the first 2.
		int numActiveColliders = isPiece ? numActivePhysics : colliders.Count;
		for(int i = 0; i < colliders.Count; i++) colliders[i].enabled = enabled && i < numActiveColliders;
	}

	void ReadColliders () {
		Collider2D hullCollider = boundsData != null ? boundsData.convexHull : null;
		foreach(Collider2D c in GetComponents<Collider2D>()) {
			// The hull collider is not a physics path; RefreshAdapter reads it into convexHull.
			if(c == hullCollider) continue;
			if(c is PolygonCollider2D) {
				var poly = (PolygonCollider2D)c;
				for(int p = 0; p < poly.pathCount; p++) AddPath(poly.GetPath(p), c.offset);
			}
			else if(c is EdgeCollider2D) {
				AddPath(((EdgeCollider2D)c).points, c.offset);
				// A single edge collider makes the whole object non-solid.
				solidPhysics = false;
			}
			else continue;
			colliders.Add(c);
		}
		// Counts paths, not colliders, so a polygon collider with no paths gives no physics.
		hasPhysics = numActivePhysics > 0;
	}

	void AddPath (Vector2[] points, Vector2 offset) {
		List<Vector2> path = NewPhysicsPath();
		for(int i = 0; i < points.Length; i++) path.Add(points[i] + offset);
	}

	// Re-reads the geometry from the source mesh after it changed.
	public void RefreshAdapter () {
		Mesh mesh = meshFilter != null ? meshFilter.sharedMesh : null;
		// Without a mesh, every array is empty and the bounding circle comes from the physics
		// paths alone.
		Vector3[] verts = mesh != null ? mesh.vertices : new Vector3[0];
		int n = verts.Length;
		cachedVertices = new FastValueList<Vector3>(0);
		cachedVertices.array = verts;
		cachedVertices.length = n;
		cachedIndices = mesh != null ? mesh.triangles : new int[0];
		cachedIndexCount = cachedIndices.Length;
		// UVs and colours are used only when there is one per vertex; otherwise they become zero
		// UVs and opaque white.
		cachedUVs = mesh != null && mesh.uv.Length == n ? mesh.uv : new Vector2[n];
		cachedColors = mesh != null && mesh.colors32.Length == n ? mesh.colors32 : Filled(n);
		Vector2[] uv2 = mesh != null ? mesh.uv2 : null;
		// When uv2 does not match the vertex count, cachedUV2s and hasUV2 keep their earlier
		// values.
		if(uv2 != null && uv2.Length == n && n > 0) {
			cachedUV2s = uv2;
			hasUV2 = true;
		}

		if(boundsData != null && boundsData.convexHull != null) {
			convexHull = new List<Vector2>();
			// Hull points are shifted by the collider offset into local space.
			foreach(Vector2 p in boundsData.convexHull.points) convexHull.Add(p + boundsData.convexHull.offset);
		}
		GenerateBoundingCircle();
	}

	static Color32[] Filled (int n) {
		var colors = new Color32[n];
		for(int i = 0; i < n; i++) colors[i] = new Color32(255, 255, 255, 255);
		return colors;
	}

	// Pieces keep the builder's arrays, so their cached vertices are the mesh's own vertex array;
	// a piece without a builder has no geometry.
	public void SetGeometry (MeshBuilder builder) {
		cachedVertices = new FastValueList<Vector3>(0);
		if(builder == null) {
			cachedIndexCount = 0;
			return;
		}
		cachedVertices.array = builder.vertexArray;
		// The builder's arrays can be longer than what is used, so the lengths come from
		// currentVertex and indices.Count.
		cachedVertices.length = builder.currentVertex;
		cachedUVs = builder.uvArray;
		cachedColors = builder.colorArray;
		cachedUV2s = hasUV2 ? builder.uv2Array : null;
		cachedIndices = builder.indexArray;
		cachedIndexCount = builder.indices.Count;
	}

	public FastValueList<Vector3> GetCachedVertices () {
		if(cachedVertices == null) RefreshAdapter();
		return cachedVertices;
	}

	public void SetUV2 (FastValueList<Vector2> uvs) {
		// Without a builder this writes into the filter's shared mesh, which every object using
		// that mesh sees.
		Mesh mesh = meshBuilder != null ? meshBuilder.mesh : meshFilter.sharedMesh;
		mesh.uv2 = uvs.array;
		cachedUV2s = uvs.array;
		hasUV2 = true;
	}

	public Material[] sharedMaterials {
		get {
			Material[] materials = meshRenderer.sharedMaterials;
			// Null unless the renderer has more than one material.
			return materials.Length > 1 ? materials : null;
		}
	}

	public void GenerateBoundingCircle () {
		if(boundsData != null && boundsData.customBoundingCircle) {
			// A custom circle is used as it is, without the scale factor applied below.
			boundingCircleCenter = boundsData.boundingCircleCenter;
			boundingCircleRadius = boundsData.boundingCircleRadius;
			return;
		}
		FastValueList<Vector3> verts = GetCachedVertices();
		Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
		// max starts at -MaxValue, so min.x > max.x after the loops means there were no points at
		// all.
		Vector2 max = -min;
		for(int i = 0; i < verts.length; i++) Encapsulate(ref min, ref max, verts.array[i]);
		for(int p = 0; p < numActivePhysics; p++) {
			List<Vector2> path = physics[p];
			for(int i = 0; i < path.Count; i++) Encapsulate(ref min, ref max, path[i]);
		}
		if(min.x > max.x) {
			boundingCircleCenter = Vector2.zero;
			boundingCircleRadius = 0f;
			return;
		}
		// The radius is compared with world distances, so it is scaled by the larger axis scale.
		Vector3 scale = xform.lossyScale;
		boundingCircleCenter = (min + max) * 0.5f;
		// The centre stays in local space; the radius is half the box diagonal times the larger
		// absolute scale. For example, a 4 x 3 box at scale (2, 1) gives 2.5 × 2 = 5.
		boundingCircleRadius = (max - min).magnitude * 0.5f * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y));
	}

	static void Encapsulate (ref Vector2 min, ref Vector2 max, Vector2 p) {
		min.x = Mathf.Min(min.x, p.x);
		min.y = Mathf.Min(min.y, p.y);
		max.x = Mathf.Max(max.x, p.x);
		max.y = Mathf.Max(max.y, p.y);
	}

	public bool DynamicBounds {
		set { dynamicBoundingCircle = value; }
	}

	public bool IsVisible {
		get { return isVisible; }
		set {
			isVisible = value;
			UpdateShown();
			for(int i = 0; i < children.length; i++) children.array[i].splittableMesh.IsVisible = value;
		}
	}

	public bool IsCut {
		get { return children.length > 0; }
	}

	public bool WasCutBy (SplitData split) {
		if(split.deactivatedMeshes.Contains(this)) return true;
		for(int i = 0; i < children.length; i++) {
			if(children.array[i].splittableMesh.WasCutBy(split)) return true;
		}
		return false;
	}

	public Vector3 UnsplitPosition {
		get { return unsplitPosition; }
		set {
			unsplitPosition = value;
			// A dynamic mesh only stores the value; a static one moves and is resplit at once, if
			// a GameController exists.
			if(isDynamic) return;
			xform.position = value;
			if(GameController.instance != null) GameController.instance.splitManager.dynamicSplitter.ResplitStaticMesh(this);
		}
	}

	public GoTween TweenPosition (Vector3 pos, float duration, GoEaseType ease, bool killRunning) {
		if(killRunning) Go.killAllTweensWithTarget(this);
		// The tween drives UnsplitPosition by name, so a static mesh is resplit at every step.
		return Go.to(this, duration, new GoTweenConfig().vector3Prop("UnsplitPosition", pos).setEaseType(ease));
	}

	// dynamicBounds: regenerate the bounding circle on every dynamic pass while dynamic.
	public void MarkDynamic (bool dynamic, bool dynamicBounds = false) {
		if(dynamic == isDynamic) return;
		SplitManager splitManager = GameController.instance.splitManager;
		if(dynamic) {
			// A static mesh's split data is removed before the mesh changes registry.
			splitManager.RemoveMeshFromData(this);
			meshList.Remove(this);
			dynamicMeshList.Add(this);
			isDynamic = true;
			dynamicBoundingCircle = dynamicBounds;
		}
		else {
			splitManager.dynamicSplitter.RemoveDynamicMesh(this);
			dynamicMeshList.Remove(this);
			meshList.Add(this);
			isDynamic = false;
			// A disabled component means "deactivated by a cut", so the mesh is enabled again
			// before it is resplit as static.
			enabled = true;
			splitManager.dynamicSplitter.ResplitStaticMesh(this);
		}
	}

	public void DynamicResplit (AbstractGoTween tween = null) {
		// Re-reads the mesh first so the resplit uses its current geometry.
		RefreshAdapter();
		GameController.instance.splitManager.dynamicSplitter.ResplitStaticMesh(this);
	}

	public int NumPhysics {
		get { return physics.Count; }
	}

	public int NumActivePhysics {
		get { return numActivePhysics; }
	}

	public List<Vector2> GetPhysics (int i) {
		return physics[i];
	}

	public Vector2[] GetPhysicsRaw (int i) {
		return physics[i].ToArray();
	}

	public Collider2D GetCollider (int i) {
		return colliders[i];
	}

	// Takes the next stored path (emptied) into use; pieces reuse their lists between cuts.
	public List<Vector2> NewPhysicsPath () {
		// The list grows only when every stored path is already in use.
		if(numActivePhysics == physics.Count) physics.Add(new List<Vector2>());
		List<Vector2> path = physics[numActivePhysics++];
		path.Clear();
		return path;
	}

	// Gives a piece one collider per active path: closed polygons when solid, edge chains otherwise.
	public void ApplyPhysics (Collider2D template) {
		for(int i = 0; i < numActivePhysics; i++) {
			Vector2[] points = physics[i].ToArray();
			Collider2D c = null;
			// Searches from slot i onward for a collider of the needed kind and swaps it into slot
			// i, so the colliders before i stay tied to their paths.
			for(int j = i; j < colliders.Count && c == null; j++) {
				if((colliders[j] is PolygonCollider2D) == solidPhysics) {
					c = colliders[j];
					colliders[j] = colliders[i];
					colliders[i] = c;
				}
			}
			if(c == null) {
				c = solidPhysics ? (Collider2D)gameObject.AddComponent<PolygonCollider2D>() : gameObject.AddComponent<EdgeCollider2D>();
				colliders.Add(c);
				// The new collider is added at the end and then swapped into slot i.
				colliders[colliders.Count - 1] = colliders[i];
				colliders[i] = c;
			}
			// A polygon collider gets only path 0; each path has its own collider.
			if(solidPhysics) ((PolygonCollider2D)c).SetPath(0, points);
			else ((EdgeCollider2D)c).points = points;
			if(template != null) {
				c.sharedMaterial = template.sharedMaterial;
				c.isTrigger = template.isTrigger;
			}
		}
		UpdateShown();
	}

	public void ClearPhysics () {
		// The lists and colliders are kept; on a piece, a zero count switches every collider off.
		numActivePhysics = 0;
		UpdateShown();
	}
}
