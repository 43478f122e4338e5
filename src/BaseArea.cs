/*
 * Defines an area as a set of polygon pieces (SubArea) in the transform's local space. Each piece
 * carries its own offset, so split halves can move apart without moving the object. While enabled,
 * the component is in the AreaManager registry. Point and circle tests turn the world position
 * into local space, subtract each enabled piece's offset, and test the piece's polygon. OnSplit
 * and OnUnsplit count how many split pieces were created from this area: the first split disables
 * it, and the count returning to zero enables it again through the overridable SetEnabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent( typeof( AreaHelper ) )]
[SelectionBase]
public class BaseArea : MonoBehaviour {
	[HideInInspector]
	public Transform xform;
	/// <summary>
	/// This world position is captured in Awake and DynamicResplit. DynamicSplitArea moves the
	/// transform back to it before replaying the splits.
	/// </summary>
	[NonSerialized]
	public Vector3 unsplitPosition;
	public PolygonCollider2D shape;
	/// <summary>
	/// Raised by OnSplit, lowered by OnUnsplit, and zeroed by ResetSplitCount.
	/// </summary>
	[NonSerialized]
	public int numSplits;

	/// <summary>
	/// One polygon piece of the area. The points are in the transform's local space, and offset
	/// shifts the whole piece.
	/// </summary>
	[System.Serializable]
	public class SubArea {
		public Transform xform;
		public BaseArea parent;
		public List<Vector2> points = new List<Vector2>();
		/// <summary>
		/// Set by CalculateBounds in local space: the box centre and half the box diagonal.
		/// </summary>
		public Vector2 boundingCircleCenter;
		public float boundingCircleRadius;
		public Vector3 offset = Vector2.zero;
		public bool enabled = true;

		/// <summary>
		/// Stack of earlier offsets. AreaManager.DisplaceArea pushes onto it and UndisplaceArea
		/// pops from it.
		/// </summary>
		public List<Vector2> offsetHistory = new List<Vector2>();

		/// <summary>
		/// Returns the top of the stack, or zero when the stack is empty.
		/// </summary>
		public Vector2 PreviousOffset {
			get {
				if( offsetHistory.Count > 0 ) {
					return offsetHistory[ offsetHistory.Count - 1 ];
				}
				return Vector2.zero;
			}
		}

		public Vector3 Offset {
			get {
				return offset;
			}
			set {
				this.offset = value;
			}
		}

		/// <summary>
		/// The world-space delta is converted into local space, so the transform's rotation and
		/// scale are taken into account. For example, with a uniform scale of 2, a world delta of
		/// (2,0) adds (1,0).
		/// </summary>
		public void ApplyOffset( Vector3 offset ) {
			this.offset += xform.InverseTransformVector( offset );
		}
	}

	[HideInInspector]
	public List<SubArea> subAreas = new List<SubArea>();
	protected bool _isEnabled = true;

	/// <summary>
	/// Caches the transform and start position. It uses the assigned collider or finds one, and
	/// adds a PolygonCollider2D if none exists.
	/// </summary>
	protected virtual void Awake() {
		xform = transform;
		unsplitPosition = transform.position;
		if( shape == null ) {
			shape = GetComponent<PolygonCollider2D>();
			if( shape == null ) {
				shape = gameObject.AddComponent<PolygonCollider2D>();
			}
		}

		if( subAreas.Count == 0 ) {
			Debug.LogWarning( "BaseArea has no data. Needs to be rebuilt.", this );
		}
	}

	void OnEnable() {
		AreaManager.Instance.Register( this );
	}

	void OnDisable() {
		AreaManager.Instance.Unregister( this );
	}

	[ContextMenu( "Dynamic Resplit" )]
	public void DynamicResplit() {
		unsplitPosition = xform.position;
		AreaManager.Instance.DynamicSplitArea( this );
	}

	// get called when an area is immediately involved in a split (hit by one)
	public virtual void OnSplit( SplitData data ) {
		// Only the first split disables the area. Later splits just raise the count.
		numSplits++;

		if( numSplits == 1 ) {
			SetEnabled( false );
		}
	}

	// called to undo a split
	public virtual void OnUnsplit( SplitData data ) {
		numSplits--;

		if( numSplits == 0 ) {
			SetEnabled( true );
		}
	}

	public virtual void SetEnabled( bool val ) {
		_isEnabled = val;
	}

	public void ResetSplitCount() {
		numSplits = 0;
	}

	/// <summary>
	/// Returns true on the first enabled piece containing the point. Disabled pieces and empty
	/// areas give false.
	/// </summary>
	public bool IsPointInside( Vector3 testPos ) {
		// transform point into local space
		testPos = xform.InverseTransformPoint( testPos );

		for( int i = 0; i < subAreas.Count; i++ ) {
			var subArea = subAreas[ i ];
			if( subArea.enabled == false ) continue;
			bool insideSubarea = IsPointInsideSubArea( testPos - subArea.offset, subArea );
			if( insideSubarea ) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Each piece is tested for the centre inside it first, then for any edge lying closer than the
	/// radius.
	/// </summary>
	public bool IsCircleTouching( Vector3 testPos, float radius ) {
		// transform point into local space
		testPos = xform.InverseTransformPoint( testPos );

		for( int i = 0; i < subAreas.Count; i++ ) {
			var subArea = subAreas[ i ];
			var offsetPos = testPos - subArea.offset;
			if( subArea.enabled == false ) continue;

			bool insideSubarea = IsPointInsideSubArea( offsetPos, subArea );
			if( insideSubarea ) {
				return true;
			}
			bool circleTouchingSubArea = IsCircleTouchingSubArea( offsetPos, radius, subArea );
			if( circleTouchingSubArea ) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Walks every edge, beginning with the closing edge from the last point to the first. The
	/// distance must be strictly below the radius to count. An empty point list makes the first
	/// index -1, which throws.
	/// </summary>
	public bool IsCircleTouchingSubArea( Vector2 testPos, float radius, SubArea area ) {
		float min = float.MaxValue;
		var p1 = area.points[ area.points.Count-1 ];
		for( int j = 0; j < area.points.Count; j++ ) {
			var p2 = area.points[ j ];
			min = LineSegment.MinimumDistanceToLineSegment( p1, p2, testPos );
			if( min < radius ) {
				return true;
			}
			p1 = p2;
		}
		return false;
	}

	/// <summary>
	/// Convex test: the point must lie strictly to the right of every edge, with a negative cross
	/// product, so pieces must be convex and wound clockwise in a y-up space. Points on an edge
	/// count as outside. For the square (0,0),(0,1),(1,1),(1,0), the point (0.5,0.5) gives -0.5
	/// against the edge from (1,0) to (0,0).
	/// </summary>
	public bool IsPointInsideSubArea( Vector3 testPos, SubArea area ) {
		var p1 = area.points[ area.points.Count-1 ];
		for( int j = 0; j < area.points.Count; j++ ) {
			var p2 = area.points[ j ];
			if( p1 == p2 ) {
				continue;
			}
			float dx = p2.x - p1.x;
			float dy = p2.y - p1.y;
			bool inside = dx * (testPos.y - p1.y) - dy * (testPos.x - p1.x) < 0;
			if( !inside ) {
				return false;
			}
			p1 = p2;
		}

		return true;
	}

	/// <summary>
	/// Compares the closest point on every enabled piece in local space and converts the best one
	/// back to world space. With no enabled piece, the input point comes back.
	/// </summary>
	public Vector2 GetClosestPointToArea( Vector2 point ) {
		var pt3 = xform.InverseTransformPoint( point );
		var pt2 = (Vector2)pt3;

		var best = pt2;
		float bestSqrDist = float.MaxValue;
		for( int i = 0; i < subAreas.Count; i++ ) {
			var subArea = subAreas[ i ];
			if( subArea.enabled == false ) { 
				continue;
			}
			var localPt = pt2 - (Vector2)subArea.offset;
			var closest = MathUtil.ClosestPointToPolygon2D( subArea.points, localPt );
			var sqrDist = Vector2.SqrMagnitude( closest - localPt );
			if( sqrDist < bestSqrDist ) {
				best = closest + (Vector2)subArea.offset;
				bestSqrDist = sqrDist;
			}
		}

		var output = (Vector2)xform.TransformPoint( best );
		return output;

	}

	public virtual void OnDrawGizmosSelected() {

	}

	protected virtual Color GetDefaultColor() {
		return Color.white;
	}

	private SubArea CreateSubArea( IList<Vector2> points ) {
		var subArea = new SubArea();
		subArea.xform = transform;
		subArea.parent = this;
		subArea.points.AddRange( points );
		subArea.enabled = true;

		CalculateBounds( subArea );

		subAreas.Add( subArea );
		return subArea;
	}

	/// <summary>
	/// Fits an axis-aligned box around the points. For example, (0,0),(2,0),(2,2) give centre (1,1)
	/// and radius √8/2 ≈ 1.41. An empty point list throws at points[0].
	/// </summary>
	public static void CalculateBounds( SubArea area ) {
		var bounds = new Bounds( area.points[ 0 ], Vector3.zero );
		for( int i = 0; i < area.points.Count; i++ ) {
			var pt = area.points[ i ];
			bounds.Encapsulate( pt );
		}

		area.boundingCircleCenter = bounds.center;
		area.boundingCircleRadius = (bounds.max - bounds.min).magnitude * 0.5f;
	}

	/// <summary>
	/// Only enabled pieces are drawn, each shifted by its own offset.
	/// </summary>
	public void DebugDraw( Color color ) {
		for( int i = 0; i < subAreas.Count; i++ ) {
			if( subAreas[ i ].enabled ) {
				DebugUtil.DebugDrawLineList( subAreas[ i ].points, transform, color, 0.0f, subAreas[ i ].offset );
			}
		}
	}

	[ContextMenu( "Debug Draw" )]
	protected void _DebugDraw() {
		DebugDraw( Color.white );

		foreach( var subArea in subAreas ) {
			var center = subArea.xform.TransformPoint( subArea.boundingCircleCenter );
			DebugUtil.DebugDrawCircle( center, subArea.boundingCircleRadius, Color.red, 5.0f );
		}
	}

	[ContextMenu( "Debug Info" )]
	protected void _DebugInfo() {
		Debug.Log( "SubArea Count: " + subAreas.Count + "   Num Splits: " + numSplits );
		int count = 1;
		foreach( var subArea in subAreas ) {
			Debug.Log( "SubArea " + count + " offset: " + subArea.offset.x + " " + subArea.offset.y + " " + subArea.offset.z + "   numOffsetHistories: " + subArea.offsetHistory.Count );
			count++;
		}
	}
}
