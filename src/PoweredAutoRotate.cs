/*
 * While switched on, spins target about the world z axis at rotationSpeed degrees per second,
 * stepping in Update or in FixedUpdate as useFixedUpdate selects, never both.
 */
using UnityEngine;

public class PoweredAutoRotate : Switchable
{
    public Transform target;
    public float rotationSpeed = 1f;
    public bool useFixedUpdate;

    void Update()
    {
        if (!useFixedUpdate && isActive) {
            target.Rotate(Vector3.forward, rotationSpeed * Time.deltaTime, Space.World);
        }
    }

    void FixedUpdate()
    {
        if (useFixedUpdate && isActive) {
            target.Rotate(Vector3.forward, rotationSpeed * Time.fixedDeltaTime, Space.World);
        }
    }
}
