/*
 * Keeps a static list of enabled bridges and, each frame, projects this bridge and every other one
 * through the AR world camera to screen space, logging their offset and whether it falls within
 * xTolerance and yTolerance.
 */
using UnityEngine;
using System.Collections.Generic;

public class PerspectiveBridge : MonoBehaviour
{
    /// <summary>
    /// Shared by all instances; OnEnable adds and OnDisable removes, so it tracks the bridges
    /// currently enabled.
    /// </summary>
    public static List<PerspectiveBridge> bridges = new List<PerspectiveBridge>();
    private Transform xform;
    public float xTolerance = 0.5f;
    public float yTolerance = 0.1f;

    void Awake()
    {
        xform = transform;
    }

    void OnEnable()
    {
        bridges.Add(this);
    }

    void OnDisable()
    {
        bridges.Remove(this);
    }

    void Update()
    {
        Camera cam = GameController.instance.arController.WorldCamera;
        // The Vector2 conversion drops screen depth, so bridges at different distances can still
        // line up.
        Vector2 thisScreenPos = cam.WorldToScreenPoint(xform.position);

        for (int i = 0; i < bridges.Count; i++) {
            PerspectiveBridge b = bridges[i];
            if (b == this) continue;

            Vector2 otherScreenPos = cam.WorldToScreenPoint(b.xform.position);
            Vector2 delta = otherScreenPos - thisScreenPos;
            Debug.Log("delta " + delta);

            if (Mathf.Abs(delta.y) < yTolerance && Mathf.Abs(delta.x) < xTolerance) {
                Debug.Log("maybe good bridge??");
            }
        }
    }
}
