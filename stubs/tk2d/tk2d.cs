// Stand-in for 2D Toolkit: sprites, sliced/clipped/tiled sprites, text meshes, camera and camera anchors (values stored and read back).
using UnityEngine;

/// <summary>
/// Sprites, text meshes and anchors only store values and read them back; tk2dCameraAnchor places
/// itself at a viewport corner, edge or centre of its camera each LateUpdate.
/// </summary>
public class tk2dBaseSprite : MonoBehaviour
{
	public enum Anchor { LowerLeft, LowerCenter, LowerRight, MiddleLeft, MiddleCenter, MiddleRight, UpperLeft, UpperCenter, UpperRight }

	public Color _color = Color.white;
	public Vector3 _scale = Vector3.one;

	public Color color { get { return _color; } set { _color = value; } }
	public Vector3 scale { get { return _scale; } set { _scale = value; } }
	public float Alpha { get { return _color.a; } set { _color.a = value; } }
}

public static class tk2dAnchorExtensions
{
	public static Vector3 GetNormalizedAnchor(this tk2dBaseSprite.Anchor a)
	{
		int i = (int)a;
		return new Vector3((i % 3) * 0.5f, (i / 3) * 0.5f, 0f);
	}
}

public class tk2dSprite : tk2dBaseSprite { }

public class tk2dSlicedSprite : tk2dBaseSprite
{
	public Vector2 _dimensions = new Vector2(100f, 100f);
	public float borderLeft, borderTop;

	public Vector2 dimensions { get { return _dimensions; } set { _dimensions = value; } }
}

public class tk2dClippedSprite : tk2dBaseSprite
{
	public Vector2 _clipTopRight = Vector2.one;

	public Vector2 clipTopRight { get { return _clipTopRight; } set { _clipTopRight = value; } }
}

public class tk2dTiledSprite : tk2dBaseSprite
{
	public Vector2 _dimensions = new Vector2(100f, 100f);

	public Vector2 dimensions { get { return _dimensions; } set { _dimensions = value; } }
	public float scaleY { get { return scale.y; } }
}

public class tk2dTextMesh : MonoBehaviour
{
	public string _text = "";
	public Color _color = Color.white;
	public Color _color2 = Color.white;
	public Vector3 _scale = Vector3.one;
	public Vector2[] characterOffsets = new Vector2[0];
	public float characterWidth = 0.1f, lineHeight = 0.15f;

	public string text { get { return _text; } set { _text = value ?? ""; Commit(); } }
	public Color color2 { get { return _color2; } set { _color2 = value; } }
	public Vector3 scale { get { return _scale; } set { _scale = value; } }
	public float Alpha { get { return _color.a; } set { _color.a = value; } }

	public void SetOffsetForCharacter(int index, Vector2 offset)
	{
		if (index >= characterOffsets.Length) System.Array.Resize(ref characterOffsets, index + 1);
		characterOffsets[index] = offset;
	}

	/// <summary>
	/// Builds one quad sized from text length, character width and scale, where 2D Toolkit builds
	/// glyph geometry from a font.
	/// </summary>
	public void Commit()
	{
		var filter = GetComponent<MeshFilter>();
		if (filter == null) filter = gameObject.AddComponent<MeshFilter>();
		float w = _text.Length * characterWidth * _scale.x / 2f, h = lineHeight * _scale.y / 2f;
		var mesh = new Mesh();
		mesh.vertices = new[] { new Vector3(-w, -h, 0f), new Vector3(-w, h, 0f), new Vector3(w, h, 0f), new Vector3(w, -h, 0f) };
		mesh.triangles = new[] { 0, 1, 2, 0, 2, 3 };
		mesh.RecalculateBounds();
		filter.sharedMesh = mesh;
	}
}

public class tk2dCamera : MonoBehaviour { }

public class tk2dCameraAnchor : MonoBehaviour
{
	public tk2dBaseSprite.Anchor AnchorPoint = tk2dBaseSprite.Anchor.MiddleCenter;
	public Camera AnchorCamera { get; set; }

	public static Vector3 GetAnchoredPosition(Camera cam, tk2dBaseSprite.Anchor anchor)
	{
		Vector3 v = anchor.GetNormalizedAnchor();
		v.z = -cam.transform.position.z;
		return cam.ViewportToWorldPoint(v);
	}

	public void ForceUpdateTransform()
	{
		if (AnchorCamera == null) return;
		Vector3 p = GetAnchoredPosition(AnchorCamera, AnchorPoint);
		p.z = transform.position.z;
		transform.position = p;
	}

	void LateUpdate() { ForceUpdateTransform(); }
}
