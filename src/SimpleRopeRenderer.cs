/*
 * Draws a Rope through a LineRenderer by copying every segment position into a vertex array each
 * LateUpdate, and resizes the array when the rope's segment count changes. On the first LateUpdate
 * in play mode, it can clone the line material and set its texture tiling, either to a fixed count
 * or from the rope's length. Init expects a Rope and a LineRenderer on the same object.
 */
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class SimpleRopeRenderer : RopeRenderer
{

	LineRenderer lineRenderer;
	Vector3[] positions;

	Material material;
	bool firstRun = true;
	static ShaderPropertyName SHADERPROP_MainTex_ST = new ShaderPropertyName("_MainTex_ST");
	public int sortOrder;

	public bool stretchTexture;
	public bool autoRepeat;
	public float numTextureRepeats = 1;
	public float autoRepeatUnits = 1;

	protected override void Awake()
	{
		Init();
	}

	void Start()
	{

	}

	void UpdateMaterial()
	{
		if (stretchTexture)
		{
			if (autoRepeat)
			{
				float length = rope.CalculateLength();
				// Example: a rope 2 units long with autoRepeatUnits 0.5 repeats the texture 4
				// times.
				numTextureRepeats = length / autoRepeatUnits;
			}

			// The tiling goes on a clone so other lines sharing the material are unaffected;
			// OnDestroy frees the clone.
			material = new Material(lineRenderer.sharedMaterial);
			material.SetVector(SHADERPROP_MainTex_ST, new Vector4(numTextureRepeats, 1, 0, 0));
			lineRenderer.sharedMaterial = material;
		}
	}

	void OnDestroy()
	{
		if (material != null)
			Destroy(material);
	}

	public override void Init()
	{
		lineRenderer = GetComponent<LineRenderer>();
		rope = GetComponent<Rope>();
		lineRenderer.sortingOrder = sortOrder;

		ResizeRope();
	}

	void ResizeRope()
	{
		positions = new Vector3[rope.numSegments];
		lineRenderer.SetVertexCount(rope.numSegments);
	}

	void LateUpdate()
	{
		// Deferred to the first LateUpdate so that CalculateLength reads the segments Rope.Start
		// has built.
		if (firstRun)
		{
			firstRun = false;
			if (Application.isPlaying)
			{
				UpdateMaterial();
			}
		}

		// Follows AddNewSegment and RemoveSegment changing numSegments.
		if (positions.Length != rope.numSegments)
		{
			ResizeRope();
		}

		for (int i = 0; i < rope.segments.Count; i++)
		{
			Rope.RopeSegment segment = rope.segments[i];
			positions[i] = segment.Position;
		}

		lineRenderer.SetWidth(startWidth, endWidth);
		lineRenderer.SetPositions(positions);
	}
}
