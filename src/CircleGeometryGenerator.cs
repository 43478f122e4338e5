/*
 * Generates a flat disc, sector or ring mesh in the XY plane and assigns it to the object's
 * MeshFilter. Generate picks a base layout from innerRadius and verticalConstruction, can add
 * strips that fade to transparent along the outer and inner edges, then finalizes the MeshBuilder
 * and attaches an optional second UV set. The builder is created on the first call and reset and
 * reused on later ones. In the editor, a selected object can regenerate on each gizmo pass.
 */
using UnityEngine;
using System.Collections.Generic;

public class CircleGeometryGenerator : MonoBehaviour
{
	public int numPoints;

	public float startAngle = 0.0f;

	public float endAngle = 360.0f;

	/// <summary>
	/// Whether or not the mesh "loops" from the start angle to the end angle.
	/// </summary>
	public bool loop = true;

	public float radius = 1.0f;

	/// <summary>
	/// Supplies both the fixed corner UVs used when box projection is off and the target rect when
	/// it is on.
	/// </summary>
	public UVRect textureRect;

	/// <summary>
	/// Zero selects the solid-disc layouts; any other value builds a ring.
	/// </summary>
	public float innerRadius = 0.0f;

	public bool boxProjectUVcoords = false;

	public bool verticalConstruction = false;

	public bool generateUV2 = false;
	
	public UVRect textureRect2;

	public Vector2 uv2Offset = Vector2.zero;

	public AnimationCurve uvOffsetCurve;

	public bool uv2usesCurve = true;
	
	public float uvOffsetScaler = 0.01f;

	/// <summary>
	/// Width of the strip that fades to zero alpha inward from innerRadius; outerEdgeAA does the
	/// same outward from radius, and zero skips the strip.
	/// </summary>
	[Range( 0.0f, 0.5f )]
	public float innerEdgeAA = 0.0f;

	[Range( 0f, 0.5f )]
	public float outerEdgeAA = 0.0f;

	public bool trimGeneratedMesh = false;

	public bool debugPrintStats = false;

	/// <summary>
	/// color tints outer vertices and baseColor the centre or inner ones, giving a radial blend.
	/// </summary>
	public Color32 color;
	public Color32 baseColor;

	MeshBuilder meshBuilder = null;

	public bool drawMeshGizmo = false;
	public bool autoGenerate = false;

	void Start()
	{

	}

	[ContextMenu("Generate")]
	public void Generate()
	{
		if ( meshBuilder != null ) {
			meshBuilder.Reset();
		}

		Vector2 botLeft  = new Vector2( textureRect.x, textureRect.y );
		Vector2 topRight = new Vector2( textureRect.xMax, textureRect.yMax );

		List< Vector2 > uv2s = null;

		if ( generateUV2 ) {
			uv2s = new List< Vector2 >();
		}

		if ( innerRadius == 0.0f ) {
			if ( verticalConstruction ) {
				if ( meshBuilder == null ) {
					meshBuilder = new MeshBuilder( numPoints + 1, numPoints * 3 );
				}
				
				meshBuilder.AddVertex( Vector3.zero, GetUVCoord( botLeft, Vector3.zero ), baseColor );

				if ( generateUV2 ) {
					uv2s.Add( GetUV2( Vector3.zero ) );
				}

				float currentAngle = startAngle * Mathf.Deg2Rad;
				// The step divides endAngle, not the span from startAngle, so the sweep covers
				// endAngle degrees beginning at startAngle; 360 over 36 points gives 10 degrees
				// per step.
				float angleStep    = ( endAngle * Mathf.Deg2Rad ) / (float)numPoints;
				
				// Walks half the points, adding each with its mirror below the X axis; with
				// startAngle 0, endAngle 360 and 8 points it visits 0, 45, ..., 180 degrees, and
				// the mirrored pairs cover the disc as horizontal strips.
				for ( int i = 0; i < numPoints / 2 + 1; i++ ) {
					if ( i >= 1 ) {
						// From the second pair on, two triangles join the previous pair to the new
						// one using offsets from the builder's current vertex.
						meshBuilder.AddTriangleOffset( -2, -1, 0 );
						meshBuilder.AddTriangleOffset( 0, 1, -1 );
					}
					
					Vector3 pos = new Vector3( Mathf.Cos( currentAngle ) * radius, Mathf.Sin( currentAngle ) * radius, 0.0f );
					
					meshBuilder.AddVertex( pos, GetUVCoord( topRight, pos ), color );

					if ( generateUV2 ) {
						uv2s.Add( GetUV2( pos ) );
					}

					pos.y = pos.y * -1.0f;

					meshBuilder.AddVertex( pos, GetUVCoord( topRight, pos ), baseColor );

					if ( generateUV2 ) {
						uv2s.Add( GetUV2( pos ) );
					}
					
					currentAngle += angleStep;
				}
			} else {
				if ( meshBuilder == null ) {
					meshBuilder = new MeshBuilder( numPoints + 1, numPoints * 3 );
				}
				
				meshBuilder.AddVertex( Vector3.zero, GetUVCoord( botLeft, Vector3.zero ), baseColor );

				if ( generateUV2 ) {
					uv2s.Add( GetUV2( Vector3.zero ) );
				}
				
				float currentAngle = startAngle * Mathf.Deg2Rad;
				float angleStep    = ( endAngle * Mathf.Deg2Rad ) / (float)numPoints;
				
				for ( int i = 0; i < numPoints; i++ ) {
					Vector3 pos = new Vector3( Mathf.Cos( currentAngle ) * radius, Mathf.Sin( currentAngle ) * radius, 0.0f );
					
					meshBuilder.AddVertex( pos, GetUVCoord( topRight, pos ), color );

					if ( generateUV2 ) {
						uv2s.Add( GetUV2( pos ) );
					}

					// The last fan triangle wraps to vertex 1: with 4 points the triangles are
					// (0,1,2), (0,2,3), (0,3,4), (0,4,1), so the fan closes whatever loop is set
					// to.
					meshBuilder.AddTriangle( 0, i + 1, ( ( i + 2 ) <= numPoints ) ? i + 2 : 1 );
					
					currentAngle += angleStep;
				}
			}
		} else {
			// Inner vertices land on even indices and outer ones on odd, so this is both the
			// vertex count and the wrap modulus.
			int numVertPairs = numPoints * 2;

			if ( meshBuilder == null ) {
				meshBuilder = new MeshBuilder( numVertPairs, numPoints * 3 * 2 );
			}

			float currentAngle = startAngle * Mathf.Deg2Rad;
			float angleStep    = ( endAngle * Mathf.Deg2Rad ) / (float)numPoints;
			
			for ( int i = 0; i < numPoints; i++ ) {
				Vector3 posInner = new Vector3( Mathf.Cos( currentAngle ) * innerRadius, Mathf.Sin( currentAngle ) * innerRadius, 0.0f );
				Vector3 posOuter = new Vector3( Mathf.Cos( currentAngle ) * radius, Mathf.Sin( currentAngle ) * radius, 0.0f );
				
				meshBuilder.AddVertex( posInner, GetUVCoord( botLeft, posInner ), baseColor );

				if ( generateUV2 ) {
					uv2s.Add( GetUV2( posInner ) );
				}

				meshBuilder.AddVertex( posOuter, GetUVCoord( topRight, posOuter ), color );

				if ( generateUV2 ) {
					uv2s.Add( GetUV2( posOuter ) );
				}

				int firstVertIndex  = i * 2;
				int secondVertIndex = i * 2 + 1;

				// With 4 points, i = 3 links vertices 6 and 7 to 0 and 1 modulo 8, closing the
				// ring; with loop off that last quad is skipped.
				if ( ( i != ( numPoints - 1 ) ) || loop ) {
					meshBuilder.AddTriangle( firstVertIndex, secondVertIndex,         ( secondVertIndex + 1 ) % numVertPairs );
					meshBuilder.AddTriangle( secondVertIndex, ( secondVertIndex + 1 ) % numVertPairs, ( secondVertIndex + 2 ) % numVertPairs );
				}

				currentAngle += angleStep;
			}
		}

		if ( outerEdgeAA > 0f ) {
			float currentAngle = startAngle * Mathf.Deg2Rad;
			float angleStep    = ( endAngle * Mathf.Deg2Rad ) / (float)numPoints;
			
			float outerEdgeRadius = ( radius + outerEdgeAA );

			Color32 col = color;
			col.a = 0;

			meshBuilder.EnsureVertexCapacity( meshBuilder.currentVertex + numPoints * 2 );
			meshBuilder.EnsureTriangleCapacity( ( meshBuilder.currentTriangle + ( numPoints + 1 ) * 2 ) );

			// The strip gets its own vertices at radius, each paired with one pushed out by
			// outerEdgeAA at zero alpha, so colour fades across it.
			int firstVertex = meshBuilder.currentVertex;

			for ( int i = 0; i < numPoints + 1; i++ ) {  // Goes one over the actual num points to make sure we reference the correct triangles.
				Vector3 posOuter1 = new Vector3( Mathf.Cos( currentAngle ) * radius, Mathf.Sin( currentAngle ) * radius, 0.0f );
				Vector3 posOuter2 = new Vector3( Mathf.Cos( currentAngle ) * outerEdgeRadius, Mathf.Sin( currentAngle ) * outerEdgeRadius, 0.0f );
				
				meshBuilder.AddVertex( posOuter1, GetUVCoord( topRight, posOuter1 ), color );
				meshBuilder.AddVertex( posOuter2, GetUVCoord( topRight, posOuter2 ), col );

				if ( generateUV2 ) {
					uv2s.Add( GetUV2( posOuter1 ) );
					uv2s.Add( GetUV2( posOuter2 ) );
				}
				
				if ( i < numPoints ) {
					int vertPos = firstVertex + ( i * 2 );

					// Quad between pair i and pair i+1 as two triangles; the extra final pair lets
					// the last quad end at the sweep's far angle rather than wrap to the first
					// pair.
					meshBuilder.AddTriangle( vertPos, vertPos + 1, vertPos + 3 );
					meshBuilder.AddTriangle( vertPos, vertPos + 3, vertPos + 2 );
				}

				currentAngle += angleStep;
			}
		}

		if ( innerEdgeAA > 0f ) {
			float currentAngle = startAngle * Mathf.Deg2Rad;
			float angleStep    = ( endAngle * Mathf.Deg2Rad ) / (float)numPoints;
			
			// Mirrors the outer strip inward from innerRadius, fading baseColor to zero alpha.
			float innerEdgeRadius = ( innerRadius - innerEdgeAA );

			Color32 col = baseColor;
			col.a = 0;

			meshBuilder.EnsureVertexCapacity( meshBuilder.currentVertex + numPoints * 2 );
			meshBuilder.EnsureTriangleCapacity( ( meshBuilder.currentTriangle + ( numPoints + 1 ) * 2 ) );

			int firstVertex = meshBuilder.currentVertex;

			for ( int i = 0; i < numPoints + 1; i++ ) {
				Vector3 posOuter1 = new Vector3( Mathf.Cos( currentAngle ) * innerRadius, Mathf.Sin( currentAngle ) * innerRadius, 0.0f );
				Vector3 posOuter2 = new Vector3( Mathf.Cos( currentAngle ) * innerEdgeRadius, Mathf.Sin( currentAngle ) * innerEdgeRadius, 0.0f );
				
				meshBuilder.AddVertex( posOuter1, GetUVCoord( topRight, posOuter1 ), baseColor );
				meshBuilder.AddVertex( posOuter2, GetUVCoord( topRight, posOuter2 ), col );

				if ( generateUV2 ) {
					uv2s.Add( GetUV2( posOuter1 ) );
					uv2s.Add( GetUV2( posOuter2 ) );
				}

				if ( i < numPoints ) { 
					int vertPos = firstVertex + ( i * 2 );
					
					meshBuilder.AddTriangle( vertPos, vertPos + 1, vertPos + 3 );
					meshBuilder.AddTriangle( vertPos, vertPos + 3, vertPos + 2 );
				}
				
				currentAngle += angleStep;
			}
		}

		if ( trimGeneratedMesh ) {
			meshBuilder.TrimToFit();
		}

		meshBuilder.UpdateMesh();

		if ( generateUV2 ) {
			Vector2 nullUV = Vector2.zero;

			// Pads with zero UVs up to the capacity of the builder's uv list, so uv2 has an entry
			// for every slot reserved there, not only the vertices added here.
			while ( uv2s.Count < meshBuilder.uvs.Capacity ) {
				uv2s.Add( nullUV );
			}

			meshBuilder.mesh.uv2 = uv2s.ToArray();
		}

		meshBuilder.RecalculateBounds();

		GetComponent< MeshFilter >().sharedMesh = meshBuilder.mesh;

		if ( debugPrintStats ) {
			Debug.Log( "MeshData:\nVerts: " + meshBuilder.mesh.vertexCount + "\nTriangles:" + ( meshBuilder.mesh.triangles.Length / 3 ) );
		}
	}

	Vector2 GetUVCoord( Vector2 defaultUV, Vector3 position )
	{
		// Without box projection each vertex gets a fixed corner UV, botLeft for centre and inner
		// base points and topRight for the rest, so the texture is sampled at two spots.
		if ( boxProjectUVcoords ) {
			Vector2 verticalOffset = Vector2.zero;

			if ( uvOffsetCurve != null ) {
				// The curve is sampled by x normalised across the diameter, 0 at -radius and 1 at
				// +radius, then scaled by uvOffsetScaler to shift v.
				verticalOffset.y = uvOffsetCurve.Evaluate( ( position.x + radius ) / ( radius * 2.0f ) ) * uvOffsetScaler;
			}

			return GetBoxProjectedUVCoord( position, textureRect ) + verticalOffset;
		}

		return defaultUV;
	}

	Vector2 GetBoxProjectedUVCoord( Vector3 position, UVRect texRect )
	{
		// Maps the position into the rect relative to the circle's bounds. With radius 1, x = 0,
		// rect x 0.2 and width 0.6, u = 0.2 + 0.5 * 0.6 = 0.5.
		return new Vector2( texRect.x + ( ( position.x + radius ) / ( radius * 2.0f ) ) * texRect.width, texRect.y + ( ( position.y + radius ) / ( radius * 2.0f ) ) * texRect.height );
	}

	Vector2 GetUV2( Vector3 pos )
	{
		Vector2 verticalOffset = uv2Offset;

		// uv2Offset always applies; the curve adds to it only when uv2usesCurve is set, and
		// projection uses textureRect2.
		if ( uvOffsetCurve != null && uv2usesCurve ) {
			verticalOffset.y += uvOffsetCurve.Evaluate ( ( pos.x + radius ) / ( radius * 2.0f ) ) * uvOffsetScaler;
		}

		return GetBoxProjectedUVCoord( pos, textureRect2 ) + verticalOffset;
	}

	void OnDrawGizmosSelected()
	{
		if ( autoGenerate ) {
			Generate();
		}

		if ( drawMeshGizmo ) {
			DebugUtil.DebugDrawMeshGizmo( GetComponent< MeshFilter >().sharedMesh, transform, Color.magenta );
		}
	}
}
