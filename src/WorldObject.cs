using UnityEngine;

/// <summary>
/// Registers every enabled object in a shared list so line-segment splits can tell which side of
/// the cut each is on.
/// </summary>
public class WorldObject : MonoBehaviour
{
	public static FastList<WorldObject> objectList = new FastList<WorldObject>(32);
	[HideInInspector]
	public Transform xform;
	public bool isDynamic;              //Is this object flagged as dynamic
	public bool isBackground;           //Is this object a background type or is in the background

	public float radius;                //Radius of the object for intersection checks

	public bool skipOnManualShift;

	[System.NonSerialized]
	public bool isEnabled;
	/// <summary>
	/// This allows WorldObject to be split proportionally within the colliders bounds
	/// to avoid problems where colliders may accidentally be split at awkward locations.
	/// </summary>
	public Vector3 localOffset = Vector2.zero;

	public bool splittable = true;

	private void Awake()
    {
        xform = transform;

        if (xform.position.z != 0)
        {
            // Any non-zero z marks the object as background, overriding the inspector value.
            isBackground = true;
        }

        if (GetComponent<CircleCollider2D>() != null)
        {
            radius = GetComponent<CircleCollider2D>().radius;
        }
    }

	public bool GetSide(LineSegment lineSegment)
	{
		// The offset moves the point tested against the cut line, not the object.
		return lineSegment.GetSide(xform.position + localOffset);
	}

	public void UpdateLocalOffset(Vector2 newOffset) {
		// z is kept, so the offset stays on the object's own plane.
		localOffset.x = newOffset.x;
		localOffset.y = newOffset.y;
	}


	// Can't use Start/OnDestroy here because our object pooling deactivates objects in scene as opposed
	// to deleting them. This is incompatible with how we keep track of objects.
	void OnEnable() {
		//Anything that is active can be split.
		objectList.Add(this);
        isEnabled = true;
	}
	
	void OnDisable() {
        objectList.Remove(this);
		isEnabled = false;
	}

	void OnDrawGizmosSelected() {
		if (localOffset != Vector3.zero) {
			DebugUtil.DebugDrawCircle(xform.position + localOffset, 0.1f, Color.magenta);
		}
	}
}
