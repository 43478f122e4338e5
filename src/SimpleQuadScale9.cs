using UnityEngine;

// A nine-slice quad: borders of fixed world size (the insets) around a stretched centre. The
// border takes uvBorder of the uvRect on each side.
public class SimpleQuadScale9 : MonoBehaviour {
	public Vector2 scale = Vector2.one;
	public UVRect uvRect = new UVRect(0f, 0f, 1f, 1f);
	public float leftInset, rightInset, topInset, bottomInset;
	public float uvBorder = 0.125f;

	Mesh mesh;

	public Vector2 Scale {
		get { return scale; }
		set {
			scale = value;
			Rebuild();
		}
	}

	void Awake () {
		Rebuild();
	}

	public void Rebuild () {
		float w = scale.x * 0.5f, h = scale.y * 0.5f;
		float du = uvRect.width * uvBorder, dv = uvRect.height * uvBorder;
		SimpleQuad.BuildGrid(ref mesh, gameObject,
			new[] { -w, -w + leftInset, w - rightInset, w },
			new[] { -h, -h + bottomInset, h - topInset, h },
			new[] { uvRect.x, uvRect.x + du, uvRect.xMax - du, uvRect.xMax },
			new[] { uvRect.y, uvRect.y + dv, uvRect.yMax - dv, uvRect.yMax },
			1f);
	}
}
