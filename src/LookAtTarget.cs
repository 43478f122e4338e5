/*
 * Turns this object toward target every frame, either fully with LookAt or only around the
 * vertical axis.
 */
using UnityEngine;

public class LookAtTarget : MonoBehaviour
{
    public Transform target;
    public bool onlyYaxis;

    void Update()
    {
        if (onlyYaxis)
        {
            Vector3 delta = target.position - transform.position;
            // Converts the XZ direction to a yaw. For a target straight along +z, atan2(1,0) is
            // 90°, negated to -90, plus 90 gives 0, so the object faces forward.
            float angle = -Mathf.Atan2(delta.z, delta.x) * Mathf.Rad2Deg;
            transform.localEulerAngles = new Vector3(0,angle+90f,0);
        }
        else
        {
            transform.LookAt(target, Vector3.up);
        }
    }


}
