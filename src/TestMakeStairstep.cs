/*
 * Runs in the editor as well as in play mode, and each frame lays out startNode and its
 * descendants as a staircase.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TestMakeStairstep : MonoBehaviour
{
    public Vector2 offsetPerStep;
    public Vector2 offsetDeltaPerStep;

    public Transform startNode;

    public bool rebuildTerrain = false;

    public Vector2 firstVert;
    public Vector2 secondVert;
    public Vector2 thirdVert;
    public Vector2 fourthVert;

    void Update()
    {
        PlaceSteps(startNode, offsetPerStep);
    }

    /// <summary>
    /// Each node takes offset as its local position and passes offset + offsetDeltaPerStep to its
    /// children. Example: offsetPerStep (1,0) and delta (0,0.5) give (1,0), then (1,0.5), then
    /// (1,1), each relative to its parent.
    /// </summary>
    void PlaceSteps(Transform xform, Vector2 offset)
    {
        xform.localPosition = offset;
        offset += offsetDeltaPerStep;

        foreach (Transform child in xform)
        {
            PlaceSteps(child, offset);
        }
    }
}
