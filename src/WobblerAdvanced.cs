/*
 * Sways each mesh vertex separately, by how far its own split-mapped world position moved since
 * the last frame. Start records every vertex's local and world rest position. Update smooths each
 * vertex's displacement with SmoothDamp, rotates the original vertex about the local z axis by an
 * angle from the smoothed x motion, and writes the results to the shared mesh.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class WobblerAdvanced : MonoBehaviour {

    public SplittableMesh splittableMesh;
	Vector3 lastPos;
	Vector3[] vertCache;
	Vector3[] originalVertices;
	WobblerVert[] verts;
	Vector3 deltaVelo;
	Vector3 wobblerBasePos;
	public Vector2 scaler = Vector2.one;
	Vector3 currDelta = Vector3.zero;
	
    public float deltaSmoothSpeed = 0.5f;
    public float angleScaler = .1f;
	public float yScaler = 1f;

	/// <summary>
	/// Kept in an array and changed through verts[i] directly, because copying a struct out into a
	/// local would lose the updates.
	/// </summary>
	public struct WobblerVert {
		public Vector3 originalPos;
		public Vector3 originalWorldPos;
		public Vector3 currDelta;
		public Vector3 velo;
		public Vector3 lastPos;
	}

	void Start () {
        vertCache = splittableMesh.GetCachedVertices().array;
        originalVertices = new Vector3[vertCache.Length];
        System.Array.Copy(vertCache, originalVertices, vertCache.Length);
		verts = new WobblerVert[vertCache.Length];

		for (int i = 0; i < verts.Length; i++)
        {
			verts[i].originalPos = originalVertices[i];
			
			var wp = splittableMesh.xform.TransformPoint(originalVertices[i]);
			verts[i].originalWorldPos = wp;
			verts[i].currDelta = Vector3.zero;
			verts[i].velo = Vector3.zero;
			
			// This probably breaks when more platforms are split
			verts[i].lastPos = wp;
		}

		lastPos = splittableMesh.xform.position;
		wobblerBasePos = splittableMesh.xform.position;
	}

	public Vector3 CurrPos {
		get {
			return GameController.instance.splitManager.GetSplitPosition(wobblerBasePos);
		}
	}

	void Update() {
        for (int i = 0; i < verts.Length; i++)
        {
			var op = verts[i].originalPos;
            var np = op;

			var wp = GameController.instance.splitManager.GetSplitPosition(verts[i].originalWorldPos);

			var d = wp - verts[i].lastPos;
			verts[i].velo = MathUtil.FixVelo(verts[i].velo);

			// deltaSmoothSpeed is the SmoothDamp smoothing time; the y part of currDelta is
			// tracked but only x bends the vertex.
			verts[i].currDelta = Vector3.SmoothDamp(verts[i].currDelta, d, ref verts[i].velo, deltaSmoothSpeed);

			// Vertices at or below local y 0 get no rotation, and higher ones rotate
			// proportionally more.
			var yMod = Mathf.Max(0, op.y / yScaler);

			var angle = verts[i].currDelta.x * yMod * angleScaler;

			np = Quaternion.Euler(0, 0, angle) * op;

			vertCache[i] = np;

			verts[i].lastPos = wp;
        }
		Mesh mesh = splittableMesh.meshFilter.sharedMesh;
		mesh.vertices = vertCache;
	}
}
