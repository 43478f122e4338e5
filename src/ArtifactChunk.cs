/*
 * Slides an object by moveOffset with a Go tween and plays a tracked move-loop sound during the
 * slide. After the wait it shakes the object, plays the lock sound and stops the loop. A reverse
 * call returns the object to the position saved by the last forward slide.
 */
using System.Collections;
using UnityEngine;

public class ArtifactChunk : MonoBehaviour
{
    public Vector3 moveOffset;

    public TweenSettings moveTween;

    public Shaker shaker;
    public TatSound chunkLockSFX;

    public TatSound chunkMoveSFX;

    public PowerWire wire;

    public float shakeMagnitude = 0.3f;
    public float shakeFalloff = 0.5f;

    public float moveLoopInput = 0.4f;

    Vector3 origPos;

    TatInstance moveLoop;

    public IEnumerator SlideChunk(bool reverse = false)
    {
        moveLoop = this.SFXTriggerTracked(chunkMoveSFX, moveLoopInput);

        // Only a forward slide records the start position, so a reverse slide before any forward
        // one targets Vector3.zero.
        if (!reverse)
        {
            origPos = transform.position;
        }
        var targPos = transform.position + moveOffset;
        if (reverse)
        {
            targPos = origPos;
        }

        Go.to(transform, moveTween.duration, moveTween.Config.position(targPos));

        yield return new WaitForSeconds(moveTween.WaitTime);

        shaker.Shake(shakeMagnitude, shakeFalloff);

        this.SFXTrigger(chunkLockSFX);

        if (moveLoop != null)
            moveLoop.Stop(0.2f);
    }
}
