/*
 * Plays one scripted cut when the scene starts. After optional frame and second delays, it splits
 * from this object to target and waits again. It can then tween a shift of the new split and end
 * shifting. Any delay set to zero or less is skipped. The cut can also be fired from the Do Cut
 * context menu, and a yellow gizmo line shows the planned cut.
 */
using UnityEngine;
using System.Collections;

public class TestCutter : MonoBehaviour 
{
    public Transform target;
    public int waitFrames;
    public float waitSeconds;
    public int cutWaitFrames;
    public float cutWaitSeconds;
    [Range(-1f, 1f)]
    public float shiftAmount = 0f;
    public bool shiftAmountFromTarget = false;

    public bool releaseOnEnd;

    public SuperSimpleTweenSettings shiftTween = new SuperSimpleTweenSettings(0.5f, GoEaseType.Linear);

	// Use this for initialization
	IEnumerator Start ()
    {
        if (shiftAmountFromTarget)
        {
            // Example: with the two points 4 units apart and maxSplitDist 8, the shift is 2 / 8 =
            // 0.25. It is positive when this object is above target (Mathf.Sign also returns 1 for
            // equal heights) and negative when below.
            float halfDist = Vector2.Distance(transform.position, target.position) * 0.5f;
            float max = GameController.instance.splitManager.maxSplitDist;
            shiftAmount = (halfDist / max) * Mathf.Sign((transform.position - target.position).y);
        }

        if (waitFrames > 0)
        {
            for (int i = 0; i < waitFrames; ++i)
            {
                // Each WaitForEndOfFrame yield costs one frame, so the loop waits waitFrames
                // frames.
                yield return new WaitForEndOfFrame();
            }
        }

        if (waitSeconds > 0f)
        {
            yield return new WaitForSeconds(waitSeconds);
        }
        
        DoCut();

        if (cutWaitFrames > 0)
        {
            for (int i = 0; i < cutWaitFrames; ++i)
            {
                yield return new WaitForEndOfFrame();
            }
        }
        if (cutWaitSeconds > 0f)
        {
            yield return new WaitForSeconds(cutWaitSeconds);
        }

        if (shiftAmount != 0f)
        {
            var split = GameController.instance.splitManager.CurrentSplit;
            var input = GameController.instance.splitManager.input;

            input.ShiftTween(
                split, true, shiftTween.duration, shiftTween.easeType,
                shiftAmount, 0, true);

            // Waits for the tween's duration, so the release below happens only after the shift
            // has finished.
            yield return new WaitForSeconds(shiftTween.duration);
        }

        if (releaseOnEnd)
        {
            // When the global setting asks for it, the split line is locked before shifting ends.
            if (Globals.instance.autoLockOnShiftRelease)
            {
                GameController.instance.inputSystem.LockSplitLine(true);
            }

            GameController.instance.splitManager.input.EndShifting();
        }
	}

    [ContextMenu("Do Cut")]
    void DoCut()
    {
        Vector3 start = transform.position;
        Vector3 end = target.position;
        GameController.instance.splitManager.Split(start, end);
    }

    void OnDrawGizmos()
    {
        if (target == null)
        {
            // With no target assigned, creates a child named after this object 5 units below it,
            // so a target exists as soon as gizmos draw, in the editor too.
            var go = new GameObject(name + "_Target");
            target = go.transform;
            target.parent = transform;
            target.localPosition = new Vector3(0, -5, 0);
        }

        Gizmos.color = Color.yellow;
        Gizmos.DrawLine(transform.position, target.position);
    }
}
