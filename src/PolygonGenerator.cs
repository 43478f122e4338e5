using UnityEngine;

/// <summary>
/// Fills the outline of its PolygonCollider2D with a mesh whose texture runs along fillRotation
/// (degrees) and scrolls that way at scrollSpeed.
/// </summary>
[ExecuteInEditMode]
public class PolygonGenerator : MonoBehaviour {
	public PolygonCollider2D shape;
	public float fillRotation;
	public float scrollSpeed;
	public float fillScale = 1f;
	public Color color = Color.white;

	private MeshBuilder builder;
	private float scroll;

	void Update () {
		if(shape == null) shape = GetComponent<PolygonCollider2D>();
		scroll = (scroll + scrollSpeed * Time.deltaTime * fillScale) % 1f;
		Rebuild();
	}

	// A fan from the first point, which covers convex outlines.
	void Rebuild () {
		if(builder == null) builder = new MeshBuilder();
		builder.Reset();
		Vector2[] points = shape.points;
		Quaternion toFill = Quaternion.Euler(0f, 0f, -fillRotation);
		for(int i = 0; i < points.Length; i++) {
			Vector2 p = points[i] + shape.offset;
			Vector2 uv = (Vector2)(toFill * p) * fillScale;
			uv.x -= scroll;
			builder.AddVertex(p, uv, color);
			if(i >= 2) builder.AddTriangle(0, i - 1, i);
		}
		builder.ApplyToObject(gameObject, true);
	}
}
