/*
 * Scrolls the texture on a quad so it appears to move with one or more platforms. Rebuild makes
 * the quad from rect, stretches its UVs by aspect ratio and uvScaler, and stores aspectRatioScaler
 * as UV units per world unit. FixedUpdate adds up platform movement, converts it with that factor
 * and writes a wrapped offset into the material's _MainTex_ST. Awake gives the renderer its own
 * material copy, so the offset affects only this track.
 */
using UnityEngine;
using System.Collections.Generic;

public class MovingPlatformTrack : MonoBehaviour, IEditableRectangle
{

	public MovingPlatform movingPlatform;
	public List<PlatformFilterTrack> filteredPlatforms;

	public enum TrackingMode
	{
		TrackX, TrackY, TrackBoth
	}
	public TrackingMode trackingMode;

	private Material mat;
	static ShaderPropertyName SHADERPROP_MainTex_ST = new ShaderPropertyName("_MainTex_ST");
	private Vector2 texOffset = new Vector2(0,0);
	public float uvScaler = 1;
	/// <summary>
	/// UV units per world unit, set by Rebuild; it stays 1 until Rebuild runs.
	/// </summary>
	[HideInInspector] public float aspectRatioScaler = 1f;

	public Rect _rect = new Rect(0, 0, 10, 10);

	/// <summary>
	/// Setting rect rebuilds the mesh at once; writing _rect directly does not.
	/// </summary>
	public Rect rect
	{
		get { return _rect; }
		set
		{
			_rect = value;
			Rebuild();
		}
	}

	void Awake()
	{
		mat = GetComponent<MeshRenderer>().sharedMaterial;
		mat = new Material(mat);
		GetComponent<MeshRenderer>().sharedMaterial = mat;
	}
	public void FixedUpdate()
	{
		float aspectRatioScaler = -this.aspectRatioScaler; //UVs must be inversed because they specify texture offsets.
		float deltaX = 0;
		float deltaY = 0;
		if (movingPlatform != null)
		{
			deltaX += movingPlatform.deltaPosition.x * aspectRatioScaler;
			deltaY += movingPlatform.deltaPosition.y * aspectRatioScaler;
		}
		for (int i = 0; i < filteredPlatforms.Count; i ++) {
			var filter = filteredPlatforms[i];
			// A filtered platform only scrolls the track while it is at its given waypoint index.
			if (filter.platform.CurrentWaypoint == filter.waypointIndex) {
				deltaX += filter.platform.deltaPosition.x * aspectRatioScaler;
				deltaY += filter.platform.deltaPosition.y * aspectRatioScaler;
			}
		}
		if (trackingMode == TrackingMode.TrackX) {
			texOffset.x += deltaX;
		}
		if (trackingMode == TrackingMode.TrackY) {
			texOffset.y += deltaY;
		}
		if (trackingMode == TrackingMode.TrackBoth) {
			// TrackBoth scrolls only along v, by the length of the combined motion with the sign
			// of the vertical part. For example, (0.3, -0.4) gives -0.5. Mathf.Sign(0) is 1, so
			// purely horizontal motion counts as positive.
			texOffset.y += new Vector2(deltaX, deltaY).magnitude * Mathf.Sign(deltaY);
		}

		// C# % keeps the sign of the left operand, so offsets stay within (-1, 1); for example,
		// -1.25 % 1 is -0.25.
		texOffset.x = texOffset.x % 1f;
		texOffset.y = texOffset.y % 1f;

		// Tiling stays 1,1; only the offset half of _MainTex_ST changes.
		mat.SetVector(SHADERPROP_MainTex_ST, new Vector4(1, 1, texOffset.x, texOffset.y));
	}

	public void Rebuild()
	{
		MeshBuilder mb = new MeshBuilder(4, 6);
		Color32 color32 = Color.white;
		UVRect uvRect = new UVRect(0f, 0f, 1f, 1f);
		//Rebuild UV such that the correct aspect ratio and scaling is enforced. A tiled texture can then be applied in the material, and no manual changes to the rect are needed.
		if (trackingMode == TrackingMode.TrackX) {
			// For example, a 20x5 rect with uvScaler 1 gives u from 0 to 4, so a tiling texture
			// repeats four times along x without stretching.
			uvRect.width = (_rect.width / _rect.height) * uvScaler;
		}
		if (trackingMode == TrackingMode.TrackY || trackingMode == TrackingMode.TrackBoth) {
			uvRect.height = (_rect.height / _rect.width) * uvScaler;
		}

		mb.AddVertexFast(new Vector3(_rect.xMin, _rect.yMin), new Vector2(uvRect.x, uvRect.y), color32);
		mb.AddVertexFast(new Vector3(_rect.xMax, _rect.yMin), new Vector2(uvRect.xMax, uvRect.y), color32);
	
		mb.AddVertexFast(new Vector3(_rect.xMin, _rect.yMax), new Vector2(uvRect.x, uvRect.yMax), color32);
		mb.AddVertexFast(new Vector3(_rect.xMax, _rect.yMax), new Vector2(uvRect.xMax, uvRect.yMax), color32);
	
		// Vertices 0 to 3 are bottom-left, bottom-right, top-left and top-right; these two
		// triangles cover the quad.
		mb.AddTriangleFast(0, 2, 1);
		mb.AddTriangleFast(1, 2, 3);
		mb.UpdateMesh();

		GetComponent<MeshFilter>().sharedMesh = mb.mesh;

        //Pass computed dimensions to the material
		if (trackingMode == TrackingMode.TrackX) {
			// Using the 20x5 example in TrackX, 4/20 gives 0.2 UV per world unit, so a platform
			// moving 1 unit shifts the offset by -0.2 in FixedUpdate.
			aspectRatioScaler = uvRect.xMax / _rect.width;
		} else {
			aspectRatioScaler = uvRect.yMax / _rect.height;
		}
	}

	/// <summary>
	/// Pairs a platform with the waypoint index at which its motion counts toward this track's
	/// scroll.
	/// </summary>
	[System.Serializable]
	public class PlatformFilterTrack
	{
		public MovingPlatform platform;
		public int waypointIndex;
	}
}
