/*
 * After delay seconds, makes up to three splits two seconds apart. Each runs from this object to
 * targXform shifted by 0, 1 or 2 times offsetPerCut, and a numCuts above 3 still gives three.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TestPerfCutter : MonoBehaviour
{
    public Transform targXform;
    public Vector3 offsetPerCut;
    public float slide = 0f;
    public float delay = 4f;
    public int numCuts = 3;

    IEnumerator Start()
    {
        yield return new WaitForSeconds(delay);

        if (numCuts > 0)
        {
            DoCut(Vector3.zero);
        }
        yield return new WaitForSeconds(2f);
        if (numCuts > 1)
        {
            DoCut(offsetPerCut * 1f);
        }
        yield return new WaitForSeconds(2f);
        if (numCuts > 2)
        {
            DoCut(offsetPerCut * 2f);
        }
    }

    public void DoCut(Vector3 offset)
    {
        GameController.instance.splitManager.Split(transform.position, targXform.position + offset);
        GameController.instance.splitManager.CurrentSplit.lineVisuals.ShowEnabled(true, 2f);

        // A nonzero slide tweens the new split's shift by that amount over 0.5 seconds, linearly.
        if (slide != 0f)
        {
            GameController.instance.splitManager.input.ShiftTween(
                GameController.instance.splitManager.CurrentSplit, true, 0.5f,
                GoEaseType.Linear, slide, 0f, true);
        }
    }
}
