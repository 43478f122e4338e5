/*
 * Defines a target segment from this transform to endPoint and keeps a static registry of the
 * enabled instances.
 */
using System.Collections.Generic;
using UnityEngine;

public class AutoSnapLine : MonoBehaviour {

	public Transform endPoint;

	[System.NonSerialized]
	public float idealShiftDist;
	[System.NonSerialized]
	public Vector2 idealShiftVec;

	public LineSegment line;

	[Header( "hacky way to avoid doing math - pick true or false to set the direction things need to slide in" )]
	public bool useRightShift = true;

    /// <summary>
    /// The segment and ideal values are captured on enable only; moving the transforms later
    /// changes nothing until the component is re-enabled.
    /// </summary>
    public void OnEnable() {
        line = new LineSegment( transform.position, endPoint.position );
        // The shift vector is the full end minus start, and the distance is its length.
        idealShiftVec = line.end - line.start;
        idealShiftDist = Vector2.Distance( line.start, line.end );
        snapLines.Add( this );
    }
    void OnDisable() {
        if ( snapLines.Contains( this ) ) {
            snapLines.Remove( this );
        }
    }

    void OnDrawGizmosSelected() {
        Gizmos.color = Color.yellow;
        Gizmos.DrawLine( transform.position, endPoint.position );
    }

    /// <summary>
    /// Shared by all instances; entries are added in OnEnable and removed in OnDisable.
    /// </summary>
    public static List<AutoSnapLine> snapLines = new List<AutoSnapLine>();
}
