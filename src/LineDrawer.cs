/*
 * Collects vertices, UVs, colours and triangles in lists and writes them into one reused Mesh.
 * Calls go in this order: Begin clears the lists, StartNewLine sets each polyline's first point,
 * AddPoint adds each following point, and Finish uploads everything; AddCornerCap can add squares
 * at any time. Each AddPoint adds a pair of vertices and joins it to the previous pair with two
 * triangles. Clear empties both the lists and the mesh.
 */
using UnityEngine;
using System.Collections.Generic;

// Builds ribbon meshes from polylines given in the owner's local space. Each point takes the
// current width (half the ribbon width), colour times alphaScaler and a v that advances by
// uvDeltaPerSegment plus uvScaler per unit of length; u spans fillUVrect across the ribbon.
public class LineDrawer {
	public float width = 1f;
	public Color32 color = new Color32(255, 255, 255, 255);
	public float alphaScaler = 1f;
	public float uvStart;
	public float uvScaler = 1f;
	public float uvDeltaPerSegment;
	public UVRect fillUVrect = new UVRect(0f, 0f, 1f, 1f);

	/// <summary>
	/// A single Mesh that every Finish overwrites, so callers can keep a reference to it.
	/// </summary>
	readonly Mesh mesh = new Mesh();
	readonly List<Vector3> verts = new List<Vector3>();
	readonly List<Vector2> uvs = new List<Vector2>();
	readonly List<Color32> colors = new List<Color32>();
	readonly List<int> tris = new List<int>();

	Vector3 last;
	Vector2 lastNormal;
	float lastWidth;
	Color32 lastColor;
	float v;
	/// <summary>
	/// Index of the first vertex of the previous pair, or -1 before the line has any segment.
	/// </summary>
	int lastLeft;

	public LineDrawer (Transform owner) {
		mesh.name = owner.name + " line";
	}

	public Mesh Mesh {
		get { return mesh; }
	}

	public void Begin () {
		verts.Clear();
		uvs.Clear();
		colors.Clear();
		tris.Clear();
	}

	public void StartNewLine (Vector3 p) {
		last = p;
		lastNormal = new Vector2(0f, 1f);
		lastWidth = width;
		lastColor = CurrentColor();
		v = uvStart;
		// With -1 the first AddPoint always adds a starting pair instead of mitring one that does
		// not exist.
		lastLeft = -1;
	}

	public void AddPoint (Vector3 p, bool fixCorners = false) {
		// Only x and y set the direction; z still passes through to the vertices.
		Vector2 d = p - last;
		float len = d.magnitude;
		// A zero-length segment reuses the last normal (up at line start), which avoids dividing
		// by zero.
		Vector2 n = len > 0f ? new Vector2(-d.y, d.x) / len : lastNormal;
		if (fixCorners && lastLeft >= 0) {
			// Mitre the joint: both segments share the previous pair, pushed out along the bisector.
			Vector2 mid = (lastNormal + n).normalized;
			// The offset is the half width divided by the cosine between the bisector and the new
			// normal, floored at 0.2 so a sharp turn reaches at most 5 times the width. At a right
			// angle the dot is about 0.707, so the offset is about 1.41 times lastWidth.
			Vector3 off = mid * (lastWidth / Mathf.Max(0.2f, Vector2.Dot(mid, n)));
			verts[lastLeft] = last + off;
			verts[lastLeft + 1] = last - off;
		} else {
			AddPair(last, n, lastWidth, lastColor, v);
		}
		// The start pair is the last pair in the list: either the one just added or the mitred
		// pair.
		int a = verts.Count - 2;
		// For example, with uvDeltaPerSegment 0 and uvScaler 0.5, a segment 4 long moves v by 2.
		v += uvDeltaPerSegment + len * uvScaler;
		lastWidth = width;
		lastColor = CurrentColor();
		AddPair(p, n, lastWidth, lastColor, v);
		// Quad between the start pair (a, a+1) and the end pair (a+2, a+3), split along a+1 to
		// a+2.
		tris.Add(a); tris.Add(a + 2); tris.Add(a + 1);
		tris.Add(a + 1); tris.Add(a + 2); tris.Add(a + 3);
		lastLeft = a + 2;
		last = p;
		lastNormal = n;
	}

	public void AddCornerCap (Vector3 p, float size) {
		float h = size * 0.5f;
		int a = verts.Count;
		Color32 c = CurrentColor();
		for (int i = 0; i < 4; i++) {
			// The two bits of i choose the corner (0 bottom-left, 1 bottom-right, 2 top-left, 3
			// top-right), which matches a pair's layout, so the same triangle order works.
			int x = i & 1, y = i >> 1;
			verts.Add(p + new Vector3(x == 0 ? -h : h, y == 0 ? -h : h, 0f));
			uvs.Add(new Vector2(x == 0 ? fillUVrect.x : fillUVrect.xMax, y == 0 ? fillUVrect.y : fillUVrect.yMax));
			colors.Add(c);
		}
		tris.Add(a); tris.Add(a + 2); tris.Add(a + 1);
		tris.Add(a + 1); tris.Add(a + 2); tris.Add(a + 3);
	}

	public void Finish () {
		mesh.Clear();
		mesh.vertices = verts.ToArray();
		mesh.uv = uvs.ToArray();
		mesh.colors32 = colors.ToArray();
		mesh.triangles = tris.ToArray();
		mesh.RecalculateBounds();
	}

	public void Clear () {
		Begin();
		mesh.Clear();
	}

	Color32 CurrentColor () {
		Color32 c = color;
		// alphaScaler is clamped to 0..1. For example, alpha 200 with 0.5 gives 100.
		c.a = (byte)(c.a * Mathf.Clamp01(alphaScaler));
		return c;
	}

	void AddPair (Vector3 p, Vector2 n, float w, Color32 c, float vCoord) {
		Vector3 off = n * w;
		// v is measured in rect heights, so v = 1 lands on the top edge of fillUVrect.
		float vv = fillUVrect.y + vCoord * fillUVrect.height;
		verts.Add(p + off);
		verts.Add(p - off);
		uvs.Add(new Vector2(fillUVrect.x, vv));
		uvs.Add(new Vector2(fillUVrect.xMax, vv));
		colors.Add(c);
		colors.Add(c);
	}
}
