/*
 * x and y are the bottom-left corner, so the top corners use yMax. With (0, 0, 1, 1), topLeft is
 * (0, 1) and bottomRight is (1, 0).
 */
using UnityEngine;
using System;

// A rectangle in texture (UV) space.
[Serializable]
public struct UVRect {
	public float x;
	public float y;
	public float width;
	public float height;

	public UVRect (float x, float y, float width, float height) {
		this.x = x;
		this.y = y;
		this.width = width;
		this.height = height;
	}

	/// <summary>
	/// Example: x 0.25 and width 0.5 give xMax 0.75.
	/// </summary>
	public float xMax { get { return x + width; } }
	public float yMax { get { return y + height; } }

	public Vector2 topLeft { get { return new Vector2(x, yMax); } }
	public Vector2 topRight { get { return new Vector2(xMax, yMax); } }
	public Vector2 bottomLeft { get { return new Vector2(x, y); } }
	public Vector2 bottomRight { get { return new Vector2(xMax, y); } }
}
