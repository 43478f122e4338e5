/*
 * Pans the camera at the start of a level, either by riding along with an attached WaypointMover
 * or by tweening through extraNodes to a target position at a fixed planar speed. Awake registers
 * the component with GameController and holds the mover inactive until the PanTween coroutine
 * runs.
 */
using UnityEngine;
using System.Collections;

public class PanStart : MonoBehaviour {

    public Transform[] extraNodes;

    public WaypointMover waypointMover;

    public GoEaseType easeType = GoEaseType.SineInOut;
    public float distancePerSecond = 20;

    public float delay = 1;

    void Awake()
    {
        GameController.instance.panStart = this;

        waypointMover = GetComponent<WaypointMover>();

        if (waypointMover != null)
        {
            waypointMover.SetActive(false);
        }
    }

    public float GetDuration(Vector3 toPos, Vector3 fromPos)
    {
        // Only x and y count: a 40-unit move at distancePerSecond 20 takes 2 seconds.
        float magnitude = ((Vector2)(toPos - fromPos)).magnitude;

        return magnitude / distancePerSecond;
    }

    public IEnumerator PanTween(Vector3 targetPos, Camera cam)
    {
        if (waypointMover != null)
        {
            if (waypointMover != null)
            {
                waypointMover.SetActive(true);
            }

            // The camera's x and y are pinned to this object every frame until the mover stalls;
            // extraNodes and targetPos are not used on this path.
            while (waypointMover.IsStalled == false)
            {
                GameController.instance.gameCamera.transform.SetWorldXY(transform.position);
                yield return null;
            }
            GameController.instance.gameCamera.transform.SetWorldXY(transform.position);

            yield break;
        }

        // Each leg is timed from the previous node, the first from this object's position.
        Vector3 fromPos = transform.position;
        for (int i = 0; i < extraNodes.Length; i++)
        {
            Transform node = extraNodes[i];
            Vector3 targPos = node.position;

            float duration = GetDuration(targPos, fromPos);
            fromPos = targPos;

            cam.transform.TweenPosition(targPos, duration, easeType);

            yield return new WaitForSeconds(duration);
        }

        float panDuration = GetDuration(targetPos, fromPos);

        cam.transform.TweenPosition(targetPos, panDuration, easeType);

        yield return new WaitForSeconds(panDuration);
    }
}
