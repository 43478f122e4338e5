/*
 * Draws a flickering electric arc with a LineRenderer. The arc either follows part of a Rope's
 * segments or, in anchor mode, runs straight between two points. When useWirePower is set, each
 * LateUpdate reads the powered range from the PowerWire. The vertex positions are rebuilt only
 * when an unscaled-time countdown runs out, so the random jitter refreshes at updateFrequency
 * rather than every frame. Trailing unused vertices are collapsed onto the last drawn point, the
 * shared material's texture offset scrolls every frame, and a looping sound follows the wire's
 * power state.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class ElectricityArcVisuals : MonoBehaviour
{
	/// <summary>
	/// Cached id of the texture tiling/offset vector that LateUpdate scrolls and OnDestroy resets.
	/// </summary>
	private static ShaderPropertyName SHADERPROP_MainTex_ST = new ShaderPropertyName("_MainTex_ST");

	public float updateFrequency = 0.1f;
	public int numVertices = 100;
	public LineRenderer lineRenderer;

	public Rope rope;
	public PowerWire powerWire;
	/// <summary>
	/// Fraction from 0 to 1 along the rope where the arc ends; overwritten from the PowerWire each
	/// frame while useWirePower is set.
	/// </summary>
	public float drawEnd = 1f;
	public bool useWirePower = true;

	[Tooltip("In anchor mode, the arc will be between two points, instead of following a rope.")]
	public bool anchorMode = false;
	public Vector3 anchorPoint = new Vector3(0, 0, 0);
	public Vector3 targetPoint = new Vector3(0, 0, 0);

	/// <summary>
	/// Target world length of one segment, used by GetSegmentCount to pick the vertex count.
	/// </summary>
	public float autoSegmentLength = 0.5f;
	/// <summary>
	/// Largest random offset per axis; anchor mode ignores the z value.
	/// </summary>
	public Vector3 jitter = new Vector3(0, 0, 0);
	public float zOffset = 0;

	public float uvScaleX = 1f;
	public float uvSpeed = 6f;

	public int sortOrder;


	/// <summary>
	/// Vertex buffer with numVertices entries; EnsureSegments can grow it but never shrinks it.
	/// </summary>
	Vector3[] positions;

	/// <summary>
	/// Seconds until the next rebuild. It may go below zero, and adding updateFrequency to it keeps
	/// the overshoot so the average rate holds.
	/// </summary>
	float countdown;
	int drawIndex;

	TatInstance audioLoop;
	public bool hasSound;
	public TatSoundObject arcStartSFX;
	public TatSoundObject arcLoopSFX;

	public static ElectricityArcVisuals CreateArc(Transform parentTransform = null, bool hasSound = true)
	{
		GameObject arcObj = Instantiate(Globals.instance.electricityArcPrefab, Vector3.zero, Quaternion.identity, parentTransform);
		arcObj.transform.localPosition = Vector3.zero; // Instantiate's parent vector doesn't seem to be tied to local space
		var arc = arcObj.GetComponent<ElectricityArcVisuals>();
		arc.hasSound = hasSound;
		return arc;
	}

	public void DestroyArc()
	{
		Destroy(gameObject);
	}

	// Use this for initialization
	void Start()
	{
		// LateUpdate writes into this buffer, so it must be allocated here before the first frame.
		positions = new Vector3[numVertices];
		lineRenderer.positionCount = numVertices;
		lineRenderer.sortingOrder = sortOrder;

		// Wire-powered arcs start their sound in LateUpdate when power arrives, so only
		// free-standing arcs start it here.
		if (hasSound && !useWirePower)
		{
			audioLoop = this.SFXTriggerTracked(arcLoopSFX, 1f);
			this.SFXTriggerTracked(arcStartSFX);
		}
	}

	public float drawStart = 0f;

	public void SetAnchorMode(Vector3 fromPos, Vector3 toPos)
	{
		anchorPoint = fromPos;
		targetPoint = toPos;
		anchorMode = true;
	}

	/// <summary>
	/// Scales the count by the drawn fraction, even in anchor mode. For example, distance 4,
	/// segment length 0.5 and a range of 0.5 give ceil(4) = 4. The minimum of 3 keeps both ends
	/// plus one jittered middle point.
	/// </summary>
	int GetSegmentCount(float distance)
	{
		int segments = Mathf.CeilToInt(distance / autoSegmentLength * (drawEnd - drawStart));
		return Mathf.Max(3, segments);
	}

	// Update is called once per frame
	void LateUpdate()
	{
		if (countdown > 0)
		{
			countdown -= Time.unscaledDeltaTime;
		}

		if (useWirePower)
		{
			drawStart = powerWire.powerStart;
			drawEnd = powerWire.powerEnd;
		}

		drawStart = Mathf.Clamp01(drawStart);
		drawEnd = Mathf.Clamp01(drawEnd);
		drawIndex = 0;

		if (countdown <= 0)
		{
			if (anchorMode)
			{
				// Vector2.Distance ignores z, so depth differences do not add segments.
				float distance = Vector2.Distance(anchorPoint, targetPoint);
				DrawPowerLineAnchored(anchorPoint, targetPoint, GetSegmentCount(distance));
			}
			else
			{
				float ropeLength = rope.CalculateLength();
				DrawPowerSegment(drawStart, drawEnd, rope.segments, GetSegmentCount(ropeLength));
			}

			// Vertices past drawIndex are stacked on the last drawn point so they add no visible
			// segment; if nothing was drawn they sit at the origin.
			Vector3 endPos = drawIndex > 0 ? positions[drawIndex - 1] : Vector3.zero;
			for (int i = drawIndex; i < positions.Length; i++)
			{
				positions[i] = endPos;
			}
			lineRenderer.SetPositions(positions);
			countdown += updateFrequency;
		}

		if (uvSpeed > 0)
		{
			var srcMaterial = lineRenderer.sharedMaterial;
			// The % keeps the offset in (-1, 0]. For example, time 2.3 and speed 6 give -13.8 % 1
			// = -0.8.
			float currentX = -Time.time * uvSpeed;
			currentX %= 1f;
			Vector4 tilingOffset = new Vector4(uvScaleX, 1f, currentX, 0f);
			// This writes to the shared material, so every renderer using it scrolls together;
			// OnDestroy puts the default back.
			srcMaterial.SetVector(SHADERPROP_MainTex_ST, tilingOffset);
		}

		if (useWirePower)
		{
			// Power on/off
			if (hasSound && powerWire.HasPower() && audioLoop == null)
			{
				audioLoop = this.SFXTriggerTracked(arcLoopSFX);

				// Each looping child starts at a random point in its clip so repeated arcs do not
				// sound in step.
				foreach (var child in audioLoop.instanceChildren)
				{
					child.source.time = UnityEngine.Random.value * child.source.clip.length;
				}

				this.SFXTriggerTracked(arcStartSFX);
			}
			else if (!powerWire.HasPower() && audioLoop != null)
			{
				audioLoop.Stop();
				audioLoop = null;
			}
		}
	}

	void OnDestroy()
	{
		// Reset UVs
		if (lineRenderer != null && uvSpeed > 0)
		{
			var srcMaterial = lineRenderer.sharedMaterial;
			srcMaterial.SetVector(SHADERPROP_MainTex_ST, new Vector4(1f, 1f, 0f, 0f));
		}

		if (audioLoop != null)
		{
			audioLoop.Stop();
			audioLoop = null;
		}
	}

	/// <summary>
	/// Maps pos from 0 to 1 onto segment indices. With 5 segments, pos 0.6 gives exactIndex 2.4, a
	/// lerp 0.4 of the way from segment 2 to segment 3. pos 1 returns the last segment. The path
	/// must not be empty.
	/// </summary>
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

	void DrawPowerLineAnchored(Vector3 start, Vector3 end, int numSegments)
	{
		EnsureSegments(numSegments);

		for (int i = 0; i < numSegments; i++)
		{

			// Dividing by numSegments - 1 puts the first vertex exactly on start and the last
			// exactly on end.
			Vector3 pos = Vector3.Lerp(start, end, i / (numSegments - 1f));

			if (i > 0 && i < numSegments - 1) // don't jitter the first and last back
			{
				pos += new Vector3(
					UnityEngine.Random.Range(-jitter.x, jitter.x),
					UnityEngine.Random.Range(-jitter.y, jitter.y),
					0
				);
			}

			positions[drawIndex] = pos;
			drawIndex++;
		}
	}

	void DrawPowerSegment(float start, float end, List<Rope.RopeSegment> path, int numSegments)
	{
		EnsureSegments(numSegments);

		start = Mathf.Clamp01(start);
		end = Mathf.Clamp01(end);

		for (int i = 0; i < numSegments; i++)
		{

			float percent = Mathf.Lerp(start, end, i / (numSegments - 1f));
			Vector3 pos = GetPosAlongPath(path, percent);

			// The test is on percent, not on the index, so the ends of a partial range such as 0.2
			// to 0.7 are jittered; only points at the rope's true ends stay fixed.
			if (percent > 0 && percent < 1) // don't jitter the first and last back
			{
				pos += new Vector3(
					UnityEngine.Random.Range(-jitter.x, jitter.x),
					UnityEngine.Random.Range(-jitter.y, jitter.y),
					UnityEngine.Random.Range(-jitter.z, jitter.z)
				);
			}

			// Points that would run past the buffer are dropped with a warning instead of writing
			// out of range.
			if (drawIndex < positions.Length)
			{
				positions[drawIndex] = pos;
				drawIndex++;
			}
			else
			{
				Debug.LogWarning("electricity renderer ran out of vertices.");
			}
		}
	}

	/// <summary>
	/// Doubles numVertices until it fits; for example, 100 needing 130 becomes 200. The old
	/// contents are copied over and the LineRenderer count is matched to the new size.
	/// </summary>
	void EnsureSegments(int numVerts)
	{
		while (numVertices < numVerts)
		{
			numVertices *= 2;
		}

		if (numVertices != positions.Length)
		{
			var originalPositions = positions;
			positions = new Vector3[numVertices];
			Array.Copy(originalPositions, positions, originalPositions.Length);
			lineRenderer.positionCount = numVertices;
		}
	}
}
