/*
 * Each frame runs the walkable-area sensor on a ray from startRay toward endRay, with
 * sensorLength, layerMask, areaSize and the draw flag taken from the inspector.
 */
using UnityEngine;

public class TestColliderWalkableArea : MonoBehaviour
{
    public Transform startRay;
    public Transform endRay;
    public LayerMask layerMask;

    public float areaSize = 1f;
    public float sensorLength = 99f;

    public bool drawSensors = true;


    public void Update()
    {
        Vector2 start = startRay.position;
        Vector2 dir = (Vector2)(endRay.position - startRay.position);

        WalkableAreaSensor.TestRayAreaWalkable(
            start, dir, sensorLength, layerMask.value, areaSize, drawSensors);
    }
}
