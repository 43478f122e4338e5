/*
 * Collects vertex, uv, colour and triangle data in lists and copies them into fixed-length arrays
 * for a single Mesh. Callers Reset, add vertices and triangles, then call UpdateMesh or
 * ApplyToObject; UpdateColors can later refresh colours alone. Each array is sized to a list's
 * capacity, not its count, so capacity drives both growth and padding.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Growable vertex, uv, colour and index buffers written into one Mesh and reused after Reset.
/// The arrays pushed into the mesh are as long as the vertex capacity (unused vertices sit at the
/// origin), so vertex-sized data set on the mesh later must be padded to uvs.Capacity.
/// </summary>
public class MeshBuilder {
	public Mesh mesh = new Mesh();

	public List<Vector3> vertices;
	public List<Vector2> uvs;
	public List<Vector2> uv2s;
	public List<Color32> colors;
	public List<int> indices;

	public int currentVertex;
	public int currentTriangle;

	// The arrays last pushed into the mesh.
	[NonSerialized] public Vector3[] vertexArray = new Vector3[0];
	[NonSerialized] public Vector2[] uvArray = new Vector2[0];
	[NonSerialized] public Vector2[] uv2Array = new Vector2[0];
	[NonSerialized] public Color32[] colorArray = new Color32[0];
	[NonSerialized] public int[] indexArray = new int[0];

	public MeshBuilder () : this(4, 2) {
	}

	public MeshBuilder (int vertexCapacity, int triangleCapacity) {
		vertices = new List<Vector3>(vertexCapacity);
		uvs = new List<Vector2>(vertexCapacity);
		uv2s = new List<Vector2>(vertexCapacity);
		colors = new List<Color32>(vertexCapacity);
		indices = new List<int>(triangleCapacity * 3);
	}

	public int CurrentVertex {
		get { return currentVertex; }
	}

	public void Reset () {
		vertices.Clear();
		uvs.Clear();
		uv2s.Clear();
		colors.Clear();
		indices.Clear();
		currentVertex = 0;
		currentTriangle = 0;
	}

	public void AddVertex (Vector3 pos, Vector2 uv, Color32 color) {
		// When full, capacity grows to twice the count plus four (4 becomes 12), and all four
		// vertex lists grow together.
		if(currentVertex >= vertices.Capacity) EnsureVertexCapacity(currentVertex * 2 + 4);
		AddVertexFast(pos, uv, color);
	}

	// The second uv channel takes the vertex position, so a second texture can tile across it.
	public void AddVertex (Vector3 pos, Vector2 uv, Color32 color, bool hasUV2) {
		AddVertex(pos, uv, color);
		// Vertices added without uv2 leave uv2s shorter, so later uv2 entries land on the wrong
		// vertices unless every vertex supplies one.
		if(hasUV2) uv2s.Add(pos);
	}

	public void AddVertex (Vector3 pos, Vector2 uv, Color32 color, Vector2 uv2) {
		AddVertex(pos, uv, color);
		uv2s.Add(uv2);
	}

	/// <summary>
	/// Skips the capacity check, so reserve room first with EnsureVertexCapacity to keep the four
	/// lists' capacities equal, since UpdateMesh sizes every array from vertices.Capacity.
	/// </summary>
	public void AddVertexFast (Vector3 pos, Vector2 uv, Color32 color) {
		vertices.Add(pos);
		uvs.Add(uv);
		colors.Add(color);
		currentVertex++;
	}

	public void AddTriangle (int a, int b, int c) {
		// From 2 triangles this grows to 6, which is 18 indices.
		if(indices.Count + 3 > indices.Capacity) EnsureTriangleCapacity(currentTriangle * 2 + 2);
		AddTriangleFast(a, b, c);
	}

	public void AddTriangleFast (int a, int b, int c) {
		indices.Add(a);
		indices.Add(b);
		indices.Add(c);
		currentTriangle++;
	}

	// Indices relative to the next vertex to be added.
	public void AddTriangleOffset (int a, int b, int c) {
		AddTriangle(currentVertex + a, currentVertex + b, currentVertex + c);
	}

	public void EnsureVertexCapacity (int count) {
		if(vertices.Capacity >= count) return;
		vertices.Capacity = count;
		uvs.Capacity = count;
		uv2s.Capacity = count;
		colors.Capacity = count;
	}

	public void EnsureTriangleCapacity (int triangles) {
		if(indices.Capacity < triangles * 3) indices.Capacity = triangles * 3;
	}

	/// <summary>
	/// With capacity equal to count, UpdateMesh pushes no padding.
	/// </summary>
	public void TrimToFit () {
		vertices.Capacity = vertices.Count;
		uvs.Capacity = uvs.Count;
		uv2s.Capacity = uv2s.Count;
		colors.Capacity = colors.Count;
		indices.Capacity = indices.Count;
	}

	public void UpdateMesh () {
		// Arrays are reused while capacity is unchanged, which avoids new allocations on every
		// rebuild.
		int n = vertices.Capacity;
		if(vertexArray.Length != n) {
			vertexArray = new Vector3[n];
			uvArray = new Vector2[n];
			uv2Array = new Vector2[n];
			colorArray = new Color32[n];
		}
		Fill(vertices, vertexArray);
		Fill(uvs, uvArray);
		Fill(colors, colorArray);
		// Rounds down to whole triangles (capacity 7 gives 6); unused slots stay zero, forming
		// empty triangles on vertex 0.
		int ic = indices.Capacity / 3 * 3;
		if(indexArray.Length != ic) indexArray = new int[ic];
		Fill(indices, indexArray);

		// Clearing first drops the old triangles, which could otherwise point past a shorter new
		// vertex array.
		mesh.Clear();
		mesh.vertices = vertexArray;
		mesh.uv = uvArray;
		mesh.colors32 = colorArray;
		if(uv2s.Count > 0) {
			Fill(uv2s, uv2Array);
			mesh.uv2 = uv2Array;
		}
		mesh.triangles = indexArray;
	}

	public void UpdateColors () {
		// Writes into the array sized by the last UpdateMesh, so colours added after it may no
		// longer fit.
		Fill(colors, colorArray);
		mesh.colors32 = colorArray;
	}

	public void RecalculateBounds () {
		mesh.RecalculateBounds();
	}

	public void ApplyToObject (GameObject go, bool recalculateBounds) {
		UpdateMesh();
		if(recalculateBounds) RecalculateBounds();
		MeshFilter filter = go.GetComponent<MeshFilter>();
		if(filter == null) filter = go.AddComponent<MeshFilter>();
		if(go.GetComponent<MeshRenderer>() == null) go.AddComponent<MeshRenderer>();
		filter.sharedMesh = mesh;
	}

	static void Fill<T> (List<T> list, T[] array) {
		list.CopyTo(array);
		// Zeroing the tail clears data left from an earlier, larger build.
		Array.Clear(array, list.Count, array.Length - list.Count);
	}
}
