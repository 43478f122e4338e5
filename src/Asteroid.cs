/*
 * Moves a SplittableMesh at a constant velocity, with optional wraparound between start and end on
 * each axis.
 */
using UnityEngine;

public class Asteroid : MonoBehaviour {

	public Vector3 deltaMovement;

	SplittableMesh smesh;

	public bool clampMovementX;
	public float startX;
	public float endX;
	public bool clampMovementY;
	public float startY;
	public float endY;

	void Awake() {
		smesh = GetComponent<SplittableMesh>();
	}

	void Update() {

		// Movement uses the unsplit position, so splits do not change its path.
		Vector3 pos = smesh.UnsplitPosition;
		pos += deltaMovement * Time.deltaTime;

		if ( clampMovementX ) {
			// Wraps only in the direction of travel, e.g. with start -10, end 10 and +x velocity,
			// reaching 10.05 jumps to -10.
			if ( pos.x > endX && deltaMovement.x > 0f ) {
				pos.x = startX;
			}
			if ( pos.x < startX && deltaMovement.x < 0f ) {
				pos.x = endX;
			}
		}
		if ( clampMovementY ) {
			if ( pos.y > endY && deltaMovement.y > 0f ) {
				pos.y = startY;
			}
			if( pos.y < startY && deltaMovement.y < 0f ) {
				pos.y = endY;
			}
		}
		smesh.UnsplitPosition = pos;
	}
}
