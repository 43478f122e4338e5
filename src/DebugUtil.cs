/*
 * Draws debug shapes for the scene view: circles, rectangles, polylines and mesh wireframes.
 * DebugDrawMesh and DebugDrawMeshGizmo share one edge walker and differ only in the line call
 * passed to it, which is either Debug.DrawLine or Gizmos.DrawLine.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Debug drawing with Debug.DrawLine (or Gizmos); no effect on the game.
/// </summary>
public static class DebugUtil
{
	public static void DebugDrawCircle( Vector3 center, float radius, Color color, float duration = 0f, bool depthTest = true )
	{
		// 24 segments of 15° each, drawn in the XY plane from angle 0. The last point returns to
		// the first and closes the loop.
		const int segments = 24;
		Vector3 prev = center + new Vector3( radius, 0f, 0f );
		for ( int i = 1; i <= segments; ++i ) {
			float a = i * 360f / segments * Mathf.Deg2Rad;
			Vector3 next = center + new Vector3( Mathf.Cos( a ) * radius, Mathf.Sin( a ) * radius, 0f );
			Debug.DrawLine( prev, next, color, duration, depthTest );
			prev = next;
		}
	}

	public static void DebugDrawMesh( Mesh mesh, Transform xform, Color color )
	{
		DrawMeshEdges( mesh, xform, ( a, b ) => Debug.DrawLine( a, b, color ) );
	}

	public static void DebugDrawMeshGizmo( Mesh mesh, Transform xform, Color color )
	{
		Gizmos.color = color;
		DrawMeshEdges( mesh, xform, Gizmos.DrawLine );
	}

	/// <summary>
	/// Draws all three edges of every triangle in world space, so an edge shared by two triangles
	/// is drawn twice.
	/// </summary>
	static void DrawMeshEdges( Mesh mesh, Transform xform, System.Action< Vector3, Vector3 > line )
	{
		Vector3[] verts = mesh.vertices;
		int[] tris = mesh.triangles;
		for ( int i = 0; i + 2 < tris.Length; i += 3 ) {
			Vector3 a = xform.TransformPoint( verts[ tris[i] ] );
			Vector3 b = xform.TransformPoint( verts[ tris[i + 1] ] );
			Vector3 c = xform.TransformPoint( verts[ tris[i + 2] ] );
			line( a, b );
			line( b, c );
			line( c, a );
		}
	}

	public static void DebugDrawLineList( List< Vector2 > points, Transform xform, Color color, float duration, Vector3 offset = default( Vector3 ) )
	{
		// The polyline is left open: the last point is not joined to the first. The offset is
		// added in local space before the transform.
		for ( int i = 0; i + 1 < points.Count; ++i ) {
			Debug.DrawLine( xform.TransformPoint( (Vector3)points[i] + offset ), xform.TransformPoint( (Vector3)points[i + 1] + offset ), color, duration );
		}
	}

	public static void DebugDrawRect( Vector3 center, Vector3 size, Color color, float duration )
	{
		// The rectangle is axis-aligned in the XY plane at the centre's z; size.z is ignored.
		Vector3 h = size * 0.5f;
		Vector3 a = center + new Vector3( -h.x, -h.y, 0f );
		Vector3 b = center + new Vector3( h.x, -h.y, 0f );
		Vector3 c = center + new Vector3( h.x, h.y, 0f );
		Vector3 d = center + new Vector3( -h.x, h.y, 0f );
		Debug.DrawLine( a, b, color, duration );
		Debug.DrawLine( b, c, color, duration );
		Debug.DrawLine( c, d, color, duration );
		Debug.DrawLine( d, a, color, duration );
	}
}
