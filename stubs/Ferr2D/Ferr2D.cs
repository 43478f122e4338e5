// Stand-in for Ferr2D: path terrain (keeps its tint), path (holds its points, computes their bounds) and the path interface.
using System.Collections.Generic;
using UnityEngine;

public interface Ferr2D_IPath
{
	void Build(bool aFullRebuild);
}

public class Ferr2DT_PathTerrain : MonoBehaviour
{
	public Color vertexColor { get; set; } = Color.white;

	public void Build(bool aFullRebuild) { }
}

public class Ferr2D_Path : MonoBehaviour
{
	public List<Vector2> pathVerts = new List<Vector2>();

	public Rect GetBounds()
	{
		if (pathVerts.Count == 0) return new Rect(0f, 0f, 0f, 0f);
		float x0 = pathVerts[0].x, y0 = pathVerts[0].y, x1 = x0, y1 = y0;
		foreach (var p in pathVerts) {
			x0 = Mathf.Min(x0, p.x); y0 = Mathf.Min(y0, p.y);
			x1 = Mathf.Max(x1, p.x); y1 = Mathf.Max(y1, p.y);
		}
		return new Rect(x0, y0, x1 - x0, y1 - y0);
	}
}
