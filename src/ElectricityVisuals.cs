/*
 * Builds an electric line mesh along part of a Rope each frame through a LineDrawer whose Mesh
 * feeds this object's MeshFilter. LateUpdate takes the powered range from the PowerWire when
 * useWirePower is set and clamps it. It then runs one DrawPowerSegment pass between Begin and
 * Finish. Points are moved into this object's local space, and the texture scrolls because the UVs
 * start at time multiplied by scrollSpeed.
 */
using UnityEngine;
using System.Collections.Generic;

public class ElectricityVisuals : MonoBehaviour
{
	public Rope rope;
	public PowerWire powerWire;
	public float drawEnd = 1f;
	public bool useWirePower = true;

	[Tooltip("How many segments will be used for each length of 'power' from 0.0 to 1.0")]
	public float segmentsPerUnit = 20f;

	public bool fixCorners = true;

	public UVRect fillUVRect;

	public float uvDeltaPerSegment = 1f;
	public float uvScaler = 1f;
	public float lineWidth = 1f;
	public float scrollSpeed = -6f;
	public Vector3 jitter = new Vector3(0, 0, 0);
	public float zOffset = 0;

	LineDrawer lineDrawer;
	MeshRenderer meshRenderer;
	MeshFilter meshFilter;
	Transform xform;

	public float drawStart = 0f;
	public Color32 lineColor;
	public int numLoops = 1;

	// Use this for initialization
	void Start()
	{
		// The inspector value is replaced by the rope's own segment count at start.
		segmentsPerUnit = rope.numSegments;
		xform = transform;
		meshRenderer = GetComponent<MeshRenderer>();
		meshFilter = GetComponent<MeshFilter>();
		lineDrawer = new LineDrawer(rope.xform);
		lineDrawer.fillUVrect = fillUVRect;

		// The MeshFilter shares the LineDrawer's mesh, so each Finish updates what is rendered.
		meshFilter.sharedMesh = lineDrawer.Mesh;
	}

	// Update is called once per frame
	void LateUpdate()
	{
		if (useWirePower)
		{
			drawStart = powerWire.powerStart;
			drawEnd = powerWire.powerEnd;
		}

		drawStart = Mathf.Clamp01(drawStart);
		drawEnd = Mathf.Clamp01(drawEnd);

		lineDrawer.Begin();

		// With 20 segments per unit and a range of 0.25, this gives ceil(5) = 5 points; never
		// fewer than 3.
		DrawPowerSegment(drawStart, drawEnd, rope.segments, Mathf.Max(3, Mathf.CeilToInt((segmentsPerUnit * (drawEnd - drawStart)))));

		lineDrawer.Finish();
	}

	Vector3 GetPosAlongPath(List<Rope.RopeSegment> path, float pos)
	{
		float exactIndex = pos * (path.Count - 1);
		int index = Mathf.FloorToInt(exactIndex);
		float remainder = exactIndex - index;

		var posA = path[index].Position;
		if (index >= path.Count - 1)
		{
			return posA;
		}
		var posB = path[index + 1].Position;
		return Vector3.Lerp(posA, posB, remainder);
	}

	void DrawPowerSegment(float start, float end, List<Rope.RopeSegment> path, int numSegments)
	{
		start = Mathf.Clamp01(start);
		end = Mathf.Clamp01(end);
		lineDrawer.uvDeltaPerSegment = uvDeltaPerSegment;
		lineDrawer.uvStart = Time.time * scrollSpeed;
		lineDrawer.uvScaler = uvScaler;
		lineDrawer.width = lineWidth;
		lineDrawer.color = lineColor;

		for (int i = 0; i < numSegments; i++)
		{
			float percent = Mathf.Lerp(start, end, i / (numSegments - 1f));
			Vector3 pos = GetPosAlongPath(path, percent);
			if (percent > 0 && percent < 1) // don't jitter the first and last back
			{
				pos += new Vector3(
					Random.Range(-jitter.x, jitter.x),
					Random.Range(-jitter.y, jitter.y),
					0
				);
				// Interior points are added with alphaScaler 1, and points at the rope's exact
				// ends are added with 0.
				lineDrawer.alphaScaler = 1f;
			}
			else
			{
				lineDrawer.alphaScaler = 0f;
			}
			pos.z += zOffset;

			// The mesh is rendered under this transform, so world positions are converted to local
			// ones.
			pos = xform.InverseTransformPoint(pos);
			// The first point opens a new line, and each later one extends it.
			if (i > 0)
				lineDrawer.AddPoint(pos, fixCorners);
			else
				lineDrawer.StartNewLine(pos);
		}
	}
}
