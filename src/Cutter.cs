/*
 * Splits a mesh object in two along a line, drawing each piece from a reservation or from one of
 * two pools, and takes pieces back for reuse. Cut converts the line into the mesh's local space
 * and prepares two pieces as copies of the source. It then clips every triangle against the line
 * into two mesh builders and hands the physics paths to PhysicsCutter. Last, it files the pieces
 * and the source into the cut output. ClipTriangles, Clip, Map and AddLerp share scratch arrays
 * and source fields that are valid only during one clip.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Cuts one SplittableMesh along a line into two pooled SplitMesh pieces: the triangles (with uv,
/// colours and uv2) are clipped on each side, and the physics paths are cut by the PhysicsCutter.
/// Pieces come from the reservation manager first, else from the physics or normal pool.
/// </summary>
public class Cutter : MonoBehaviour {
	/// <summary>
	/// Instantiated only when no reserved piece and no pooled piece is available.
	/// </summary>
	public SplitMesh splitMeshPrefab;

	/// <summary>
	/// Created in Awake rather than set in the inspector.
	/// </summary>
	[System.NonSerialized] public PoolReservationManager reservationManager;

	public class Output {
		/// <summary>
		/// Filled by PhysicsCutter during one cut, cleared before it and copied into the cut output
		/// after.
		/// </summary>
		public FastValueList<Vector3> snapPoints = new FastValueList<Vector3>(8);
	}

	/// <summary>
	/// Pieces are kept apart by whether their source had physics, and ReturnSplitMesh pushes each
	/// back onto the stack it was drawn for.
	/// </summary>
	private Stack<SplitMesh> pool = new Stack<SplitMesh>();
	private Stack<SplitMesh> physicsPool = new Stack<SplitMesh>();
	/// <summary>
	/// Mirrors the contents of both stacks so that a second return of the same piece is ignored.
	/// </summary>
	private HashSet<SplitMesh> pooled = new HashSet<SplitMesh>();
	private Output output = new Output();

	/// <summary>
	/// Scratch arrays reused across cuts and grown only when a mesh has more vertices than any
	/// before. dist holds each vertex's signed distance, and the remaps hold its builder index on
	/// each side, or -1 before it is added.
	/// </summary>
	private float[] dist = new float[0];
	private int[] remapLeft = new int[0];
	private int[] remapRight = new int[0];
	/// <summary>
	/// A triangle clipped by a line keeps at most four corners on either side.
	/// </summary>
	private int[] clipped = new int[4];
	/// <summary>
	/// Set only while ClipTriangles runs, so Map and AddLerp can read the source without passing it
	/// through.
	/// </summary>
	private SplittableMesh source;
	private Vector3[] sourceVertices;
	private Vector2[] sourceUV2s;

	void Awake () {
		reservationManager = new PoolReservationManager();
		reservationManager.Init(this);
	}

	// True on the side where cross(lineEnd - lineStart, p - lineStart) > 0.
	public static bool GetSide (Vector2 lineStart, Vector2 lineEnd, Vector2 p) {
		// Example: for the line (0,0)→(1,0) and p = (0,1), 1*1 - 0*0 = 1 > 0 gives true. A point
		// exactly on the line gives false.
		return (lineEnd.x - lineStart.x) * (p.y - lineStart.y) - (lineEnd.y - lineStart.y) * (p.x - lineStart.x) > 0f;
	}

	/// <summary>
	/// Cuts the mesh with the line (world space, at the mesh's depth). The pieces go into
	/// createdMeshes and leftList/rightList by their world side; the mesh into deactivatedMeshes.
	/// </summary>
	public void Cut (SplittableMesh mesh, LineSegment line, SplitCutOutput cutOutput, bool physicsOnly) {
		// Triangles and physics paths are in local coordinates, so the line is moved into that
		// space before any side test.
		Vector2 localStart = mesh.xform.InverseTransformPoint(line.start);
		Vector2 localEnd = mesh.xform.InverseTransformPoint(line.end);
		// A mirrored transform swaps the sides between local and world space.
		Vector3 scale = mesh.xform.lossyScale;
		// Example: a scale of (-1, 1) gives a product of -1, so the mesh counts as mirrored.
		bool mirrored = scale.x * scale.y < 0f;

		SplitMesh left = GetPiece(mesh);
		SplitMesh right = GetPiece(mesh);
		SetupPiece(left, mesh, physicsOnly);
		SetupPiece(right, mesh, physicsOnly);

		// Tests the piece's flag, which SetupPiece set from physicsOnly or the source's own flag.
		if(!left.splittableMesh.ignoreVisuals) {
			mesh.GetCachedVertices();
			int triangles = mesh.cachedIndexCount / 3;
			MeshBuilder leftBuilder = GlobalPools.GetMeshBuilder(triangles);
			MeshBuilder rightBuilder = GlobalPools.GetMeshBuilder(triangles);
			leftBuilder.Reset();
			rightBuilder.Reset();
			ClipTriangles(mesh, localStart, localEnd, leftBuilder, rightBuilder);
			SetBuilder(left, leftBuilder);
			SetBuilder(right, rightBuilder);
		}

		// Skipped for meshes without physics or with no active paths, so those pieces get no
		// collider.
		if(mesh.hasPhysics && mesh.NumActivePhysics > 0) {
			output.snapPoints.Clear();
			PhysicsCutter.ConcavePolygonOutput result = PhysicsCutter.CutPhysics(mesh, localStart, localEnd, output);
			AddPaths(result.left, left.splittableMesh);
			AddPaths(result.right, right.splittableMesh);
			// The rejected areas now belong to the split; the next cut only forgets them.
			for(int i = 0; i < result.rejectedAreas.Count; i++) cutOutput.rejectedPhysicsAreas.Add(result.rejectedAreas[i]);
			result.rejectedAreas.Clear();
			for(int i = 0; i < output.snapPoints.length; i++) cutOutput.snapPoints.Add(output.snapPoints.array[i]);
			// Both pieces build colliders from the root mesh's first collider, or from none when
			// the root has no physics.
			Collider2D template = mesh.rootSplittableMesh.hasPhysics ? mesh.rootSplittableMesh.GetCollider(0) : null;
			left.splittableMesh.ApplyPhysics(template);
			right.splittableMesh.ApplyPhysics(template);
		}

		// The left builder holds the vertices with dist <= 0, that is the local false side of
		// GetSide, and mirroring flips which world side that is.
		left.passedLeft = !mirrored;
		right.passedLeft = mirrored;
		FinishPiece(left, cutOutput);
		FinishPiece(right, cutOutput);
		// The source is only listed for deactivation; it is not destroyed or pooled here.
		cutOutput.deactivatedMeshes.Add(mesh);
	}

	SplitMesh GetPiece (SplittableMesh mesh) {
		// Order: a reserved piece first, then the matching pool, then a new instance.
		SplitMesh piece = reservationManager.GetReservedPoolObject(mesh, mesh.hasPhysics);
		if(piece != null) return piece;
		Stack<SplitMesh> stack = mesh.hasPhysics ? physicsPool : pool;
		// A destroyed Unity object compares equal to null, so destroyed entries are popped and
		// dropped until a live one is found.
		while(piece == null && stack.Count > 0) {
			piece = stack.Pop();
			pooled.Remove(piece);
		}
		if(piece == null) piece = Instantiate(splitMeshPrefab);
		// Records which stack ReturnSplitMesh will push the piece onto.
		piece._isFromPhysicsPool = mesh.hasPhysics;
		return piece;
	}

	void SetupPiece (SplitMesh piece, SplittableMesh mesh, bool physicsOnly) {
		SplittableMesh sm = piece.splittableMesh;
		Transform src = mesh.xform;
		// Copies the local transform under the same parent, so the piece lands exactly where the
		// source was.
		piece.xform.parent = src.parent;
		piece.xform.localPosition = src.localPosition;
		piece.xform.localRotation = src.localRotation;
		piece.xform.localScale = src.localScale;
		sm.gameObject.layer = mesh.gameObject.layer;

		// A pooled piece may still hold the paths and geometry of its last use, so they are
		// cleared before reuse.
		sm.ClearPhysics();
		sm.isDynamic = false;
		sm.hasPhysics = mesh.hasPhysics;
		sm.solidPhysics = mesh.solidPhysics;
		sm.invertWinding = mesh.invertWinding;
		sm.validateChildPhysics = mesh.validateChildPhysics;
		sm.canPhysicsSnap = mesh.canPhysicsSnap;
		sm.isReflective = mesh.isReflective;
		sm.lockParallaxOnSplit = mesh.lockParallaxOnSplit;
		sm.canChangePosition = mesh.canChangePosition;
		sm.hasUV2 = mesh.hasUV2;
		sm.dynamicBoundingCircle = false;
		// Every piece of a chain of cuts points to the same original root.
		sm.rootSplittableMesh = mesh.rootSplittableMesh;
		sm.splitMesh = piece;
		sm.unsplitPosition = mesh.unsplitPosition;
		sm.ignoreVisuals = physicsOnly || mesh.ignoreVisuals;
		sm.enabled = true;
		if(mesh.meshRenderer != null) {
			piece.meshRenderer.sharedMaterials = mesh.meshRenderer.sharedMaterials;
			piece.meshRenderer.sortingOrder = mesh.meshRenderer.sortingOrder;
		}
		sm.IsVisible = mesh.IsVisible;
		sm.SetGeometry(null);
		piece.meshFilter.sharedMesh = null;

		piece.parentObject = mesh;
		piece.parent = mesh.gameObject;
		// ReturnSplitMesh later removes the piece from meshList.
		mesh.children.Add(piece);
		SplittableMesh.meshList.Add(sm);
	}

	void SetBuilder (SplitMesh piece, MeshBuilder builder) {
		// The builder's mesh is updated before the filter takes it, so the piece shows the clipped
		// triangles.
		builder.UpdateMesh();
		piece.meshBuilder = builder;
		piece.splittableMesh.meshBuilder = builder;
		piece.splittableMesh.SetGeometry(builder);
		piece.meshFilter.sharedMesh = builder.mesh;
	}

	void AddPaths (FastList<PhysicsCutter.OutputPoly> polys, SplittableMesh piece) {
		for(int i = 0; i < polys.Count; i++) {
			FastValueList<Vector2> points = polys[i].points;
			// Each output polygon becomes one new physics path on the piece.
			List<Vector2> path = piece.NewPhysicsPath();
			for(int j = 0; j < points.length; j++) path.Add(points.array[j]);
		}
	}

	void FinishPiece (SplitMesh piece, SplitCutOutput cutOutput) {
		piece.RecalculateBounds();
		piece.OnCreated();
		cutOutput.createdMeshes.Add(piece);
		(piece.passedLeft ? cutOutput.leftList : cutOutput.rightList).Add(piece.splittableMesh);
	}

	// Triangles wholly on one side are copied; crossing ones are clipped on both sides and fanned.
	void ClipTriangles (SplittableMesh mesh, Vector2 s, Vector2 e, MeshBuilder left, MeshBuilder right) {
		source = mesh;
		FastValueList<Vector3> verts = mesh.GetCachedVertices();
		sourceVertices = verts.array;
		sourceUV2s = mesh.hasUV2 ? mesh.cachedUV2s : null;
		int n = verts.length;
		if(dist.Length < n) {
			dist = new float[n];
			remapLeft = new int[n];
			remapRight = new int[n];
		}
		float dx = e.x - s.x, dy = e.y - s.y;
		for(int i = 0; i < n; i++) {
			Vector3 v = verts.array[i];
			// This is the same cross product as GetSide, not normalised. Example: s = (0,0), e =
			// (2,0), v = (1,3) gives 2*3 - 0 = 6, so v lies on the right.
			dist[i] = dx * (v.y - s.y) - dy * (v.x - s.x);
			remapLeft[i] = -1;
			remapRight[i] = -1;
		}
		int[] tris = mesh.cachedIndices;
		// The loop bound drops a trailing partial triangle if the index count is not a multiple of
		// three.
		for(int t = 0; t + 2 < mesh.cachedIndexCount; t += 3) {
			int a = tris[t], b = tris[t + 1], c = tris[t + 2];
			// A vertex with dist exactly 0 counts as left, so a triangle touching the line at one
			// corner stays whole on one side.
			int numRight = (dist[a] > 0f ? 1 : 0) + (dist[b] > 0f ? 1 : 0) + (dist[c] > 0f ? 1 : 0);
			if(numRight == 3) right.AddTriangle(Map(right, remapRight, a), Map(right, remapRight, b), Map(right, remapRight, c));
			else if(numRight == 0) left.AddTriangle(Map(left, remapLeft, a), Map(left, remapLeft, b), Map(left, remapLeft, c));
			else {
				Clip(right, remapRight, true, a, b, c);
				Clip(left, remapLeft, false, a, b, c);
			}
		}
		source = null;
		sourceVertices = null;
		sourceUV2s = null;
	}

	void Clip (MeshBuilder builder, int[] remap, bool keepRight, int a, int b, int c) {
		int count = 0;
		for(int k = 0; k < 3; k++) {
			int cur = k == 0 ? a : k == 1 ? b : c;
			int next = k == 0 ? b : k == 1 ? c : a;
			// Walks the edges a→b, b→c and c→a, keeping corners on the wanted side and inserting a
			// point wherever an edge changes side.
			bool curIn = (dist[cur] > 0f) == keepRight;
			bool nextIn = (dist[next] > 0f) == keepRight;
			if(curIn) clipped[count++] = Map(builder, remap, cur);
			// Example: dists of 2 and -6 give t = 2/8 = 0.25, where the distance interpolates to
			// zero. Exactly one of the two is positive, so the denominator is never zero.
			if(curIn != nextIn) clipped[count++] = AddLerp(builder, cur, next, dist[cur] / (dist[cur] - dist[next]));
		}
		// Fans from the first corner: three corners give one triangle and four give two.
		for(int k = 1; k + 1 < count; k++) builder.AddTriangle(clipped[0], clipped[k], clipped[k + 1]);
	}

	/// <summary>
	/// Each source vertex is added to a builder at most once per cut and then shared by every
	/// triangle that uses it.
	/// </summary>
	int Map (MeshBuilder builder, int[] remap, int i) {
		if(remap[i] < 0) {
			remap[i] = builder.currentVertex;
			AddVertex(builder, sourceVertices[i], source.cachedUVs[i], source.cachedColors[i], sourceUV2s != null ? sourceUV2s[i] : Vector2.zero);
		}
		return remap[i];
	}

	/// <summary>
	/// Crossing points are not shared, so an edge used by two triangles yields two coincident
	/// vertices.
	/// </summary>
	int AddLerp (MeshBuilder builder, int i, int j, float t) {
		int index = builder.currentVertex;
		Vector3[] v = sourceVertices;
		Vector2 uv2 = sourceUV2s != null ? Vector2.Lerp(sourceUV2s[i], sourceUV2s[j], t) : Vector2.zero;
		AddVertex(builder, Vector3.Lerp(v[i], v[j], t), Vector2.Lerp(source.cachedUVs[i], source.cachedUVs[j], t),
			Color32.Lerp(source.cachedColors[i], source.cachedColors[j], t), uv2);
		return index;
	}

	void AddVertex (MeshBuilder builder, Vector3 pos, Vector2 uv, Color32 color, Vector2 uv2) {
		// uv2 is written only when the source has it, so both builders keep the source's vertex
		// layout.
		if(sourceUV2s != null) builder.AddVertex(pos, uv, color, uv2);
		else builder.AddVertex(pos, uv, color);
	}

	public void ReturnSplitMesh (SplitMesh piece) {
		// The pooled set makes a repeated return a no-op, so no piece is pushed twice.
		if(pooled.Contains(piece)) return;
		piece.PoolReset();
		ReturnMeshBuilder(piece.meshBuilder);
		piece.meshBuilder = null;
		piece.splittableMesh.meshBuilder = null;
		piece.splittableMesh.SetGeometry(null);
		piece.meshFilter.sharedMesh = null;
		piece.meshRenderer.enabled = false;
		// The piece is hidden and parked under the cutter until GetPiece hands it out again.
		piece.xform.parent = transform;
		SplittableMesh.meshList.Remove(piece.splittableMesh);
		pooled.Add(piece);
		(piece._isFromPhysicsPool ? physicsPool : pool).Push(piece);
	}

	public void ReturnMeshBuilder (MeshBuilder builder) {
		// A physics-only piece has no builder, so null is skipped.
		if(builder != null) GlobalPools.ReturnMeshBuilder(builder);
	}
}
