/*
 * Carries this object around a rotating platform: on steps where the platform turned, it rotates
 * the object's platform-space position by deltaRotation about the local origin, keeping its
 * distance, and translates by the world-space difference; local (2,0) turned by π/2 ends at (0,2).
 */
using UnityEngine;

public class TestRotatingPlatform : MonoBehaviour {
	public MovingPlatform movingPlatform;
	
	public DynamicWorldObject worldObj;

	// Use this for initialization
	void Start () {
		
	}
	
	void FixedUpdate () {
		if (movingPlatform.deltaRotation == 0) {
			return;
		}
		Vector3 unsplitpos = GameController.instance.splitManager.GetUnsplitPosition(transform.position);
		Vector2 localpos = movingPlatform.xform.InverseTransformPoint(unsplitpos);
		Vector2 newpos = Extensions.RadToVector(Extensions.VectorToRad(localpos) + movingPlatform.deltaRotation);
		Vector2 locator = newpos*localpos.magnitude;
		Vector2 localdiff = locator - localpos;
		
		Vector2 worldpos = movingPlatform.xform.TransformPoint(locator);
		localdiff = worldpos - (Vector2)unsplitpos;
		transform.Translate(localdiff, Space.World);
	}
}
