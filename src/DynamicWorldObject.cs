using UnityEngine;

/// <summary>
/// DynamicWorldObjects play nice with the split/unsplit visual effects.
/// Some dynamic objects can be affected by the world splits in various ways, e.g. enemies getting squashed.
/// </summary>
public class DynamicWorldObject : MonoBehaviour {

    [HideInInspector]
    public Transform xform;

    public float radius;
    public static FastList<DynamicWorldObject> dynamicObjectList = new FastList<DynamicWorldObject>(16);
    [System.NonSerialized]
    public Vector3 unsplitLocalPosition;
    [System.NonSerialized]
    public bool isEnabled;

    public bool runInFixedUpdate = true;

    void Awake() {
        xform = transform;
        // The local position at Awake is kept as the unsplit position.
        unsplitLocalPosition = xform.localPosition;
        // A circle collider's radius replaces the inspector value.
        if (GetComponent<CircleCollider2D>() != null) {
            radius = GetComponent<CircleCollider2D>().radius;
        }
    }

    public bool GetSide(LineSegment lineSegment) {
        return lineSegment.GetSide(xform.position);
    }

    void OnEnable() {
        dynamicObjectList.Add(this);
        isEnabled = true;
    }

    void OnDisable() {
        dynamicObjectList.Remove(this);
        isEnabled = false;
    }
}
