/*
 * Turns a Ferr2D path into camera limits and a boundary collider. At Start it uses its own
 * CameraController or GameController's, hands it the inset rect from GetBoundsRect, and disables
 * itself if neither exists. Rebuild runs from the Ferr2D_IPath Build callback or the context menu.
 * It writes an EdgeCollider2D outline that first traces a padded box and then follows the path
 * itself.
 */
using UnityEngine;
using System.Collections.Generic;

[SelectionBase]
public class CameraBoundsHelper : MonoBehaviour, Ferr2D_IPath {

    public Ferr2D_Path path;
    public EdgeCollider2D boundsCollider;

    public float padding = 30;
    public Vector2 boundsInsetSize = new Vector2(10, 10);

    public bool reverse;

    public CameraController cameraController;

    void Start() {
        if (cameraController == null && GameController.instance != null && GameController.instance.cameraController != null) {
            cameraController = GameController.instance.cameraController;
        }
        if (cameraController != null) {
            cameraController.SetCameraBoundsRect(GetBoundsRect());
        } else {
            enabled = false;
        }
    }

    public Rect GetBoundsRect() {
        Transform x = transform;
        List<Vector2> verts = path.pathVerts;
        // Min and max start at the first vertex in world space, so the path needs at least one
        // vertex.
        Vector2 vert = x.TransformPoint(verts[0]);
        float minX = vert.x;
        float minY = vert.y;
        float maxX = minX;
        float maxY = minY;
        for (int i = 0; i < verts.Count; i++) {
            vert = x.TransformPoint(verts[i]);
            float px = vert.x;
            float py = vert.y;
            if (px < minX) { minX = px; } else if (px > maxX) { maxX = px; }
            if (py < minY) { minY = py; } else if (py > maxY) { maxY = py; }
        }

        // Center and size only feed the three-second debug line; the returned rect is built from
        // the min and max values alone.
        Vector2 center = x.TransformPoint(new Vector2((minX + maxX) * 0.5f, (minY + maxY) * 0.5f));
        Vector2 size = x.TransformVector(new Vector2(maxX - minX, maxY - minY) * 0.5f);
        Debug.DrawLine(center - size * 0.5f, center + size * 0.5f, Color.magenta, 3);

        // The inset shrinks each side. For example, x from 0 to 100 with inset 10 becomes 10 to
        // 90; an inset larger than half the width leaves min above max.
        minX += boundsInsetSize.x;
        maxX -= boundsInsetSize.x;
        minY += boundsInsetSize.y;
        maxY -= boundsInsetSize.y;

        return Rect.MinMaxRect(minX, minY, maxX, maxY);
    }

    public void Build(bool aFullRebuild) {
        Rebuild();
    }

    [ContextMenu("Rebuild")]
    public void Rebuild() {
        // Moves the first box point and the final repeated path point down by 0.001, so each sits
        // just off the point it pairs with.
        float botEdgeHack = -0.001f;

        Rect bounds = path.GetBounds();

        List<Vector2> boundsPoints = new List<Vector2>(path.pathVerts.Count + 5);

        // The five points walk the rectangle and come back to its start corner. Padding pushes
        // outward on X but inward on Y: bounds 0 to 100 with padding 30 give x at -30 and 130 and
        // y at 30 and 70.
        boundsPoints.Add(new Vector2(bounds.xMin - padding, bounds.yMin + padding + botEdgeHack));
        boundsPoints.Add(new Vector2(bounds.xMin - padding, bounds.yMax - padding));
        boundsPoints.Add(new Vector2(bounds.xMax + padding, bounds.yMax - padding));
        boundsPoints.Add(new Vector2(bounds.xMax + padding, bounds.yMin + padding));
        boundsPoints.Add(new Vector2(bounds.xMin - padding, bounds.yMin + padding));

        int index = 0;
        Vector2 origin = new Vector2(bounds.xMin, bounds.yMin);

        // Picks the path vertex closest to the bounds' lower-left corner, so the path trace starts
        // there.
        for (int i = 0; i < path.pathVerts.Count; i++) {
            if ((path.pathVerts[i] - origin).sqrMagnitude < (path.pathVerts[index] - origin).sqrMagnitude) {
                index = i;
            }
        }

        int n = path.pathVerts.Count;
        for (int i = 0; i < n; i++) {
            // Adding n*2 keeps the index non-negative before the modulo. With n = 4 and index 2,
            // the order is 2, 3, 0, 1.
            boundsPoints.Add(path.pathVerts[(i + (n * 2) + index) % n]);
        }

        boundsPoints.Add(path.pathVerts[index].AddY(botEdgeHack));

        for (int i = 0; i < boundsPoints.Count; i++) {
            // Points are in the path's local space; they are converted through world space into
            // the collider's local space.
            boundsPoints[i] = boundsCollider.transform.InverseTransformPoint(path.transform.TransformPoint(boundsPoints[i]));
        }
        if (reverse) {
            // Reversing flips the winding direction of the whole outline.
            boundsPoints.Reverse();
        }

        boundsCollider.points = boundsPoints.ToArray();
    }
}
