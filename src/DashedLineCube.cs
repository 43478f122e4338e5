/*
 * Builds a wireframe box of line renderers sized from sizeCube's local scale, plus a separate
 * floor outline and two wires placed on the top face. Start runs Generate once with firstRun set,
 * so only that first pass gives each edge its own material copy with a texture repeat matching its
 * length. Later Generate calls from the context menu only move existing lines. SwitchTargetType
 * toggles between the air look and the ground look, and Alpha tints every line white at the given
 * opacity.
 */
using UnityEngine;

public class DashedLineCube : MonoBehaviour
{
	public Transform sizeCube;
	public MeshRenderer meshRenderer;
	public MeshFilter meshFilter;
	public LineDrawer lineDrawer;

	public LineRenderer floorLineRenderer;

	public LineRenderer leftWire;
	public LineRenderer rightWire;

	bool firstRun;
	public LineRenderer[] lineRenderers;
	private int currentLine;
	public float lineWidth = 0.1f;
	public float width = 1f;
	public float unitsPerTexRepeat = 0.1f;
	public Texture2D filledTex;
	public Texture2D dashedTex;
	bool isAir;
	public Material mat;

	void Start()
	{
		firstRun = true;
		Generate();
		firstRun = false;
	}

	float _alpha = 1f;
	public float Alpha
	{
		get
		{
			return _alpha;
		}
		set
		{
			_alpha = value;
			Color color = Color.white;
			color.a = _alpha;
			for(int i = 0; i < lineRenderers.Length; i++)
			{
				LineRenderer ln = lineRenderers[i];
				ln.endColor = ln.startColor = color;
			}

			floorLineRenderer.endColor = floorLineRenderer.startColor = color;

			leftWire.endColor = leftWire.startColor = rightWire.startColor = rightWire.endColor = color;
		}
	}

	/// <summary>
	/// Corners A to D form the bottom face and E to H the top face, each centred on the local
	/// origin; the twelve edges go bottom square, four verticals, top square, so indices 0 to 3 are
	/// always the bottom edges SwitchTargetType toggles.
	/// </summary>
	[ContextMenu("Generate")]
	public void Generate()
	{
		Vector3 halfExtents = sizeCube.localScale * 0.5f;

		Vector3 A = new Vector3 (-(halfExtents.x), -(halfExtents.y), -(halfExtents.z));
		Vector3 B = new Vector3 (-(halfExtents.x), -(halfExtents.y), halfExtents.z);
		Vector3 C = new Vector3 (halfExtents.x, -(halfExtents.y), halfExtents.z);
		Vector3 D = new Vector3 (halfExtents.x, -(halfExtents.y), -(halfExtents.z));

		Vector3 E = new Vector3 (-(halfExtents.x), halfExtents.y, -(halfExtents.z));
		Vector3 F = new Vector3 (-(halfExtents.x), halfExtents.y, halfExtents.z);
		Vector3 G = new Vector3 (halfExtents.x, halfExtents.y, halfExtents.z);
		Vector3 H = new Vector3 (halfExtents.x, halfExtents.y, -(halfExtents.z));

		// An array shorter than the twelve edges is replaced by an empty one, so GenerateLine
		// creates new child renderers for every slot.
		if(lineRenderers == null || lineRenderers.Length < 8 + 1 + 3)
		{
			lineRenderers = new LineRenderer[8 + 1 + 3];
		}

		currentLine = 0;

		GenerateLine(A, D);
		GenerateLine(D, C);
		GenerateLine(C, B);
		GenerateLine(B, A);

		GenerateLine(A, E);
		GenerateLine(D, H);
		GenerateLine(C, G);
		GenerateLine(B, F);

		GenerateLine(E, H);
		GenerateLine(H, G);
		GenerateLine(G, F);
		GenerateLine(F, E);

		// The floor renderer must already hold at least four positions; it traces the same bottom
		// square as edges 0 to 3.
		floorLineRenderer.SetPosition (0, A);
		floorLineRenderer.SetPosition (1, D);
		floorLineRenderer.SetPosition (2, C);
		floorLineRenderer.SetPosition (3, B);

		// Wires
		leftWire.transform.localPosition = new Vector3 (halfExtents.x * -0.5f, halfExtents.y * 1f, 0f);
		// Both wires sit at the top face height, a quarter of the box width either side of centre;
		// for a box 4 wide, halfExtents.x is 2, so the wires land at x = -1 and x = 1.
		rightWire.transform.localPosition = new Vector3 (halfExtents.x * 0.5f, halfExtents.y * 1f, 0f);
	}

	public void SwitchTargetType(bool isAir)
	{
		// Only acts on a change; isAir starts false, so a first call with false leaves every
		// renderer as it was.
		if(this.isAir != isAir)
		{
			this.isAir = isAir;
			floorLineRenderer.enabled = !isAir;
			lineRenderers[0].enabled = lineRenderers[1].enabled = lineRenderers[2].enabled = lineRenderers[3].enabled = isAir;

			leftWire.enabled = rightWire.enabled = isAir;
		}
	}

	/// <summary>
	/// Fills lineRenderers in call order using currentLine, lazily creating a child LineRenderer in
	/// local space when the slot is empty.
	/// </summary>
	private void GenerateLine (Vector3 _from, Vector3 _to)
	{
		LineRenderer ln = lineRenderers[currentLine];
		if(ln == null) 
		{
			GameObject rd = new GameObject("LineSegment");
			rd.transform.parent = transform;
			rd.transform.localPosition = Vector3.zero;
			ln = lineRenderers[currentLine] = rd.AddComponent<LineRenderer>();
			ln.alignment = LineAlignment.View;
			ln.loop = false;
			ln.positionCount = 2;
			ln.textureMode = LineTextureMode.Stretch;
			ln.useWorldSpace = false;
		}

		float dist = Vector3.Distance(_from, _to);
		ln.SetPosition(0, _from);
		ln.SetPosition(1, _to);
		// Texture repeats are rounded up to whole tiles, e.g. an edge of 0.25 with
		// unitsPerTexRepeat 0.1 gives 2.5, so 3 repeats.
		if(firstRun)
		{
			Material lnMat = new Material (mat);
			lnMat.mainTextureScale = new Vector2 (Mathf.CeilToInt (dist / unitsPerTexRepeat), 1f);
			ln.sharedMaterial = lnMat;

		}
		currentLine++;
	}
}
