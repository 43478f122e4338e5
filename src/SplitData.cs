/*
 * Holds one split line, the geometry derived from it, how far each side is shifted, and which
 * meshes and areas ended up on each side. Init sets the line and recomputes the derived values,
 * clears both outputs, and resets every shift. PoolReset clears the outputs so a pooled instance
 * holds no references into reused lists. GetLineAtZ projects the line to another depth through the
 * camera origin.
 */
using UnityEngine;

public class SplitData {
	public Vector2 start;
	public Vector2 end;
	public bool wasFlipped; // if true, the original 'start' and 'end' values stored in the stylusdata were flipped.
	public Vector3 cameraOrigin;

	// some derived values
	public Vector2 normal;
	/// <summary>
	/// Comes from Util.GetTangent for the start and end points.
	/// </summary>
	public Vector2 tangent;
	public Vector2 center;

	public LineSegment splitLine;
	public Plane splitPlane;

	// displacement
	public Vector2 leftOffset;
	public Vector2 rightOffset;

	public Vector2 leftShift;
	public Vector2 rightShift;
	public Vector2 leftTangentShift;
	public Vector2 rightTangentShift;

	// visuals
	public SplitLineVisuals lineVisuals;
	public Vector3 lineVisualsCenter;
	Vector2 scaledDelta;
	public bool locked;

	/// <summary>
	/// These properties read straight through to cutOutput.
	/// </summary>
	public FastList<SplittableMesh> leftList {
		get { return cutOutput.leftList; }
	}

	public FastList<SplittableMesh> rightList {
		get { return cutOutput.rightList; }
	}

	public FastList<SplittableMesh> deactivatedMeshes {
		get { return cutOutput.deactivatedMeshes; }
	}

	public FastList<SplitMesh> createdMeshes {
		get { return cutOutput.createdMeshes; }
	}

	public float time;
	private bool isUsed;

	public SplitAreaOutput areaOutput = new SplitAreaOutput();
	public SplitCutOutput cutOutput = new SplitCutOutput();

	public void Init( Vector2 start, Vector2 end, Vector3 cameraOrigin ) {
		this.start = start;
		this.end = end;
		this.cameraOrigin = cameraOrigin;

		var delta = end - start;
		scaledDelta = delta.normalized * 1500.0f;
		splitLine = new LineSegment( start - scaledDelta, end + scaledDelta );
		// The plane passes through both endpoints and the camera origin.
		splitPlane = new Plane( start, end, cameraOrigin );
		tangent = Util.GetTangent( start, end );
		// normal holds the unit direction from start to end.
		normal = delta.normalized;
		center = (start + end) * 0.5f;

		// Clears the side lists so each split starts with empty outputs.
		cutOutput.Clear();
		areaOutput.Clear();

		isUsed = false;
		locked = false;

		leftOffset = Vector2.zero;
		rightOffset = Vector2.zero;
		leftShift = Vector2.zero;
		rightShift = Vector2.zero;
		leftTangentShift = Vector2.zero;
		rightTangentShift = Vector2.zero;
	}

	// call to remove references to lists that may be reused by the SplitPool later
	public void PoolReset() {
		cutOutput.Clear();
		areaOutput.Clear();
	}

	/// <summary>
	/// Distance between the two side shifts.
	/// </summary>
	public float ShiftDistance {
		get {
			return (leftShift - rightShift).magnitude;
		}
	}

	public Vector2 LeftShift {
		get {
			return leftShift;
		}
		set {
			leftShift = value;
		}
	}

	public Vector2 RightShift {
		get {
			return rightShift;
		}
		set {
			rightShift = value;
		}
	}

	public float TangentWidth {
		get {
			return (leftTangentShift - rightTangentShift).magnitude;
		}
	}

	public float TangentWidthSqr {
		get {
			return (leftTangentShift - rightTangentShift).sqrMagnitude;
		}
	}

	/// <summary>
	/// Gives the shift length, signed by whether the shift points along normal. Mathf.Sign treats
	/// zero as positive. For example, with normal (1,0), a rightShift of (-3,4) gives -5.
	/// </summary>
	public float RightShiftFloat {
		get {
			return Mathf.Sign( Vector2.Dot( rightShift, normal ) ) * rightShift.magnitude;
		}
	}

	public float LeftShiftFloat {
		get {
			return Mathf.Sign( Vector2.Dot( leftShift, normal ) ) * leftShift.magnitude;
		}
	}

	/// <summary>
	/// Undoes any swap recorded in wasFlipped.
	/// </summary>
	public Vector2 UnflippedStart {
		get {
			return wasFlipped ? end : start;
		}
	}

	public Vector2 UnflippedEnd {
		get {
			return wasFlipped ? start : end;
		}
	}

	public Vector2 UnflippedNormal {
		get {
			return (UnflippedEnd - UnflippedStart).normalized;
		}
	}

	public bool IsUsed {
		get {
			return isUsed;
		}
		set {
			isUsed = value;
		}
	}


	// returns the line given the Z value from the position.
	// has to be offset since the path is not defined at the camera origin.
	public LineSegment GetLineAtZ( float z ) {
		// At depth 0 the stored line is returned unchanged.
		if( z == 0.0f ) {
			return splitLine;
		}

		// Each endpoint moves away from the camera's xy in proportion to depth. For example, with
		// the camera at (0,0,-10), a start of (2,0) and z of 10, the scale is 1 and the start x
		// becomes 4. The 1500-unit extension stays the same.
		float scale = z / -cameraOrigin.z;
		var start = new Vector2( 
			this.start.x + (this.start.x - cameraOrigin.x) * scale,
			this.start.y + (this.start.y - cameraOrigin.y) * scale );
		var end = new Vector2( 
			this.end.x + (this.end.x - cameraOrigin.x) * scale,
			this.end.y + (this.end.y - cameraOrigin.y) * scale
		);

		return new LineSegment( start - scaledDelta, end + scaledDelta );
	}

	/// <summary>
	/// For example, with the camera at (0,0,-10), a point at depth 10 is tested against the line
	/// rebuilt there, whose start (2,0) becomes (4,0). A point at depth 0 uses splitLine directly.
	/// </summary>
	public bool GetSide( Vector3 pos ) {
		if( pos.z == 0 ) {
			return splitLine.GetSide( pos );
		}
		var line = GetLineAtZ( pos.z );
		return line.GetSide( pos );
	}

	public float DistanceToPoint( Vector3 pos ) {
		if( pos.z == 0 ) {
			return splitLine.DistanceToPoint( pos );
		}
		var line = GetLineAtZ( pos.z );
		return line.DistanceToPoint( pos );
	}
}


// output data from the SplitFilter
public class SplitCutOutput {
	/// <summary>
	/// Initial capacity is 128 for each mesh list.
	/// </summary>
	public FastList<SplittableMesh> deactivatedMeshes = new FastList<SplittableMesh>( 128 );
	public FastList<SplitMesh> createdMeshes = new FastList<SplitMesh>( 128 );
	public FastList<SplittableMesh> leftList = new FastList<SplittableMesh>( 128 );
	public FastList<SplittableMesh> rightList = new FastList<SplittableMesh>( 128 );

	public FastList<PhysicsCutter.OutputPoly> rejectedPhysicsAreas = new FastList<PhysicsCutter.OutputPoly>( 8 );

	// a list of points that can later be snapped to
	public FastValueList<Vector3> snapPoints = new FastValueList<Vector3>( 8 );

	public void Clear() {
		deactivatedMeshes.Clear();
		createdMeshes.Clear();
		leftList.Clear();
		rightList.Clear();

		// Rejected polygons go back to their pool before the list is emptied.
		foreach( var t in rejectedPhysicsAreas ) {
			t.ReturnToPool();
		}
		rejectedPhysicsAreas.Clear();
		snapPoints.Clear();
	}
}

// output data from the Splitter when splitting a partially critter-rendered mesh.
public class SplitAreaOutput {
	/// <summary>
	/// Same layout as the mesh output, but for area pieces. AreaManager.ApplyAreaCuts appends to
	/// these lists, and Unsplit and RemoveFromSplitHistory read them back.
	/// </summary>
	public FastList<BaseArea.SubArea> deactivatedAreas = new FastList<BaseArea.SubArea>( 32 );
	public FastList<BaseArea.SubArea> createdAreas = new FastList<BaseArea.SubArea>( 32 );
	public FastList<BaseArea.SubArea> leftList = new FastList<BaseArea.SubArea>( 32 );
	public FastList<BaseArea.SubArea> rightList = new FastList<BaseArea.SubArea>( 32 );

	public void Clear() {
		deactivatedAreas.Clear();
		createdAreas.Clear();
		leftList.Clear();
		rightList.Clear();
	}
}
