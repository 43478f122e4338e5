/*
 * Spins this object about the world z axis and, each frame, casts four 2D rays along its rotated
 * local right, left, up and down axes. Each ray draws a debug line: green up to a hit, or red at
 * full length when nothing on layerMask is struck.
 */
using UnityEngine;

public class PhysicsTester : MonoBehaviour 
{
    public LayerMask layerMask;
	void Start () {
		
	}

    public float rotateSpeed = 1f;
    public float rayLength = 5f;

	// Update is called once per frame
	void Update ()
    {
        // Turns rotateSpeed degrees per second, a steady spin.
        transform.Rotate(Vector3.forward, Time.deltaTime * rotateSpeed, Space.World);

        // TransformDirection turns each local axis into world space, so the four probes turn with
        // the spin.
        CheckRay(transform.position, transform.TransformDirection(new Vector3(1f, 0f, 0f)), rayLength);
        CheckRay(transform.position, transform.TransformDirection(new Vector3(-1f, 0f, 0f)), rayLength);
        CheckRay(transform.position, transform.TransformDirection(new Vector3(0f, 1f, 0f)), rayLength);
        CheckRay(transform.position, transform.TransformDirection(new Vector3(0f, -1f, 0f)), rayLength);
	}

    bool CheckRay(Vector3 start, Vector3 dir, float length)
    {
        // Only colliders on layers included in layerMask can stop the ray.
        RaycastHit2D info = Physics2D.Raycast(start, dir, length, layerMask.value);
        if (info.collider != null)
        {
            Debug.DrawLine(start, new Vector3(info.point.x, info.point.y, start.z), Color.green);
            return true;
        }
        Debug.DrawLine(start, start + new Vector3(dir.x * length, dir.y * length, start.z), Color.red);
        return false;
    }
}
