/*
 * Rebuild turns scale, uvRect and alpha into a one-cell grid through BuildGrid. Setting Scale or
 * Alpha rebuilds the mesh, but writing the public scale or uvRect fields directly needs an
 * explicit Rebuild. BuildGrid is also a static helper: on first use it creates the mesh,
 * MeshFilter and MeshRenderer, and on every call it rewrites the mesh.
 */
using UnityEngine;

// A textured quad centred on its transform, sized by scale, with UVs from uvRect and a vertex alpha.
public class SimpleQuad : MonoBehaviour {
	public Vector2 scale = Vector2.one;
	public UVRect uvRect = new UVRect(0f, 0f, 1f, 1f);

	float alpha = 1f;
	Mesh mesh;

	public MeshRenderer meshRenderer {
		get { return GetComponent<MeshRenderer>(); }
	}

	public Vector2 Scale {
		get { return scale; }
		set {
			scale = value;
			Rebuild();
		}
	}

	public float Alpha {
		get { return alpha; }
		set {
			alpha = value;
			Rebuild();
		}
	}

	void Awake () {
		Rebuild();
	}

	public void Rebuild () {
		float w = scale.x * 0.5f, h = scale.y * 0.5f;
		BuildGrid(ref mesh, gameObject, new[] { -w, w }, new[] { -h, h }, new[] { uvRect.x, uvRect.xMax }, new[] { uvRect.y, uvRect.yMax }, alpha);
	}

	// Fills the object's mesh with a grid of quads through the given x/y lines and u/v values.
	public static void BuildGrid (ref Mesh mesh, GameObject owner, float[] xs, float[] ys, float[] us, float[] vs, float alpha) {
		// Only the first call creates and attaches a mesh; later calls refill the same Mesh
		// through the ref.
		if (mesh == null) {
			mesh = new Mesh();
			var filter = owner.GetComponent<MeshFilter>();
			if (filter == null) filter = owner.AddComponent<MeshFilter>();
			filter.sharedMesh = mesh;
			if (owner.GetComponent<MeshRenderer>() == null) owner.AddComponent<MeshRenderer>();
		}
		int n = xs.Length, m = ys.Length;
		var verts = new Vector3[n * m];
		var uvs = new Vector2[n * m];
		var colors = new Color32[n * m];
		// Each cell has two triangles. For example, 3 x lines and 3 y lines give 4 cells and 24
		// indices.
		var tris = new int[(n - 1) * (m - 1) * 6];
		// Every vertex is white with the given alpha.
		Color32 c = new Color(1f, 1f, 1f, alpha);
		for (int j = 0, t = 0; j < m; j++) {
			for (int i = 0; i < n; i++) {
				// Vertices are stored row by row, so a + n is the vertex directly above a.
				int a = j * n + i;
				verts[a] = new Vector3(xs[i], ys[j], 0f);
				uvs[a] = new Vector2(us[i], vs[j]);
				colors[a] = c;
				// Vertices in the last column or row do not start a cell.
				if (i == n - 1 || j == m - 1) continue;
				tris[t++] = a; tris[t++] = a + n; tris[t++] = a + 1;
				tris[t++] = a + 1; tris[t++] = a + n; tris[t++] = a + n + 1;
			}
		}
		mesh.Clear();
		mesh.vertices = verts;
		mesh.uv = uvs;
		mesh.colors32 = colors;
		mesh.triangles = tris;
		mesh.RecalculateBounds();
	}
}
