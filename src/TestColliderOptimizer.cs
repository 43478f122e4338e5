/*
 * Cuts each test polygon under removalTestContainer along a line and replaces it with edge
 * colliders that trace the pieces. This runs at start and from the Run Tests context menu. Each
 * child of the container supplies a polygon collider (on itself or a descendant) and an edge
 * collider whose first two points give the cut line. The line is moved into the polygon's space
 * and the polygon is cut. Every left and right piece then becomes a new EdgeCollider2D, and the
 * original colliders are disabled. Optional debug lines, shown for two seconds, draw the line, the
 * source outline and the pieces.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class TestColliderOptimizer : MonoBehaviour 
{
    public List<PolygonCollider2D> testObjects;

    public bool logArea;

    public Transform removalTestContainer;

    void Start()
    {
        RunTests();
    }

    void Update()
    {
    }

    public bool  enableSliverDebugging = true;
    public bool drawCutLine = true;
    public bool drawOriginalPoly = true;
    public bool drawCutPolys = true;

    [ContextMenu("Run Tests")]
    void RunTests()
    {
        // Class-wide setting, applied before any cut so every test in this run uses the chosen
        // sliver debugging.
        PhysicsCutter.ENABLE_SLIVER_DEBUG = enableSliverDebugging;

        foreach (Transform child in removalTestContainer)
        {
            RunRemovalTest(child);
        }
    }

    void RunRemovalTest(Transform child)
    {
        var poly = child.GetComponentInChildren<PolygonCollider2D>();
        var edgeCollider = child.GetComponent<EdgeCollider2D>();
        Transform xform = poly.transform;

        Vector2 start = child.TransformPoint(edgeCollider.points[0]);
        Vector2 end = child.TransformPoint(edgeCollider.points[1]);

        if (drawCutLine)
        {
            Debug.DrawLine(start, end, Color.yellow, 2f);
            DebugUtil.DebugDrawCircle(start, 0.2f, Color.yellow, 2f);
        }

        // After TransformPoint the endpoints are in world space, while the cut works on the
        // polygon's local points, so both move into its frame.
        start = xform.InverseTransformPoint(start);
        end = xform.InverseTransformPoint(end);

        List<Vector2> points = new List<Vector2>();
        points.AddRange(poly.points);
        // Repeats the first vertex so the outline forms a closed loop; this closed list is both
        // drawn and cut.
        points.Add(points[0]);

        if (drawOriginalPoly)
        {
            DebugUtil.DebugDrawLineList(points, xform, Color.black, 2f);
        }

        var polyResult = new PhysicsCutter.ConcavePolygonOutput();
        var debugOutput = new Cutter.Output();
        PhysicsCutter.CutConcavePolygon(
            points,
            start,
            end,
            true,
            polyResult,
            debugOutput,
            xform, 
            false,
            false
            );

        foreach (var p in polyResult.left)
        {
            if (drawCutPolys)
            {
                DebugUtil.DebugDrawLineList(p.points.ToList(), xform, Color.red, 2f, new Vector2(0f, 0f));
            }

            EdgeCollider2D newEdgeCollider = poly.gameObject.AddComponent<EdgeCollider2D>();
            newEdgeCollider.points = p.points.ToList().ToArray();
        }
        foreach (var p in polyResult.right)
        {
            if (drawCutPolys)
            {
                DebugUtil.DebugDrawLineList(p.points.ToList(), xform, Color.green, 2f, new Vector2(0f, 0f));
            }

            EdgeCollider2D newEdgeCollider = poly.gameObject.AddComponent<EdgeCollider2D>();
            newEdgeCollider.points = p.points.ToList().ToArray();
        }

        poly.enabled = false;
        edgeCollider.enabled = false;
    }
}
