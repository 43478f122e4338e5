/*
 * Each frame asks area for the point nearest testPt and, when showClosestPoint is on, draws a
 * yellow circle of radius 1 there.
 */
using UnityEngine;

public class TestAreaUtil : MonoBehaviour
{
    public BaseArea area;
    public Transform testPt;
    public bool showClosestPoint;

    void Update()
    {
        Vector2 closestPoint = area.GetClosestPointToArea(testPt.position);
        if (showClosestPoint)
        {
            DebugUtil.DebugDrawCircle(closestPoint, 1f, Color.yellow);
        }
    }
}
