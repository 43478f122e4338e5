/*
 * Builds a flat nine-patch frame mesh and textures it through its own Material copy. Regenerate
 * lays out a 4x4 vertex grid from inner and outer half-sizes and joins it into 9 quads. The
 * material is rebuilt only when the texture differs from the current one. ApplyTexture destroys
 * the previous generated material before making a new one, so each component keeps one.
 */
using UnityEngine;

public class TerrainShaderOverlay : MonoBehaviour
{
	public MeshRenderer meshRenderer;
	public MeshFilter meshFilter;

	public Texture2D texture;
	public Color color;
	public bool useColor;

	public Material baseMaterial;
	private Material material;

	public bool applyOnAwake;

	[Header("Manual regeneration properties")]
	public float genWidth;
	public float genHeight;
	public float outerPadding;

	void Awake()
	{
		if(applyOnAwake)
			ApplyTexture();
	}

	[ContextMenu("Regenerate")]
	public void ManualRegenerate()
	{
		// The outer size is the inner size plus the padding.
		Regenerate(genWidth, genHeight, genWidth + outerPadding, genHeight + outerPadding, texture);
	}

	public void Regenerate(float innerWidth, float innerHeight, float outerWidth, float outerHeight, Texture2D texture)
	{
		Color col = useColor ? color : Color.white;
		MeshBuilder builder = new MeshBuilder(16, 18);
		// These are half-extents around the center; innerWidth 2 and outerWidth 3 give columns at
		// -3, -2, 2 and 3.
		float[] xCoords = {
			-outerWidth, -innerWidth, innerWidth, outerWidth
		};

		float[] yCoords = {
			-outerHeight, -innerHeight, innerHeight, outerHeight
		};

		for (int y = 0; y < 4; y++)
		{
			for (int x = 0; x < 4; x++)
			{
				// U and V are 0 for the first two columns and rows and 1 for the last two, so the
				// middle quad spans the whole texture and the border quads stretch its edge
				// texels.
				builder.AddVertex(new Vector3(xCoords[x], yCoords[y], 0), new Vector2(x < 2 ? 0f : 1f, y < 2 ? 0f : 1f), (Color32)col);
			}
		}

		// 3x3 quads with 2 triangles each make 18 triangles over 16 vertices, matching the
		// builder's capacity; index y * 4 + x is each quad's bottom-left vertex.
		for (int y = 0; y < 3; y++)
		{
			for (int x = 0; x < 3; x++)
			{
				int index = y * 4 + x;
				builder.AddTriangle(index, index + 1, index + 4);
				builder.AddTriangle(index + 1, index + 5, index + 4);
			}
		}

		builder.ApplyToObject(gameObject, true);

		MeshRenderer mr = GetComponent<MeshRenderer>();
		// The material is rebuilt only when the texture changes. Each rebuild replaces the previous
		// Material instance.
		if (mr.sharedMaterial == null || mr.sharedMaterial.mainTexture != texture)
		{
			this.texture = texture;
			ApplyTexture();
		}
	}

	void ApplyTexture()
	{
		// The previous generated copy is destroyed so repeated calls do not pile up materials.
		if (material != null)
			Destroy(material);
		material = new Material(baseMaterial);
		material.mainTexture = texture;
		meshRenderer.sharedMaterial = material;
	}
}
