/*
 * Holds a polygon collider and an outline flag, with no behaviour of its own.
 */
using UnityEngine;

public class TestPolyDecomposer : MonoBehaviour
{
    public PolygonCollider2D poly;

    public bool drawGizmoOutline = true;
}
