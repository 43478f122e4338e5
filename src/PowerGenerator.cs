/*
 * Power source whose output needs both a switched-on Switchable state and the isGenerating flag.
 * Awake holds the flag off when there is a startup delay or a wait for level start, and the Start
 * coroutine sets it back on after the level begins and the delay passes. The sprite is tinted
 * yellow while generating and black otherwise.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PowerGenerator : MonoBehaviour, IPowerSource {
    [InspectorReadOnly]
    public bool hasPower;

    public bool isGenerating = true;
    public bool DEBUG_LOG;
    public float startupDelay = 0;
    public bool waitForLevelStart;

    public tk2dSprite sprite;

    void Awake() {
        if (startupDelay > 0 || waitForLevelStart) {
            isGenerating = false;
        }

        // Both the on and off Switchable callbacks re-read the switch state into hasPower.
        Switchable.Initialize(this, UpdateStatus, UpdateStatus);
        UpdateStatus();
    }

    IEnumerator Start() {
        if (waitForLevelStart) {
            while (!GameController.instance.HasLevelStarted) {
                yield return null;
            }
            isGenerating = true;
        }

        if (startupDelay > 0) {
            isGenerating = false;
            yield return new WaitForSeconds(startupDelay);
            isGenerating = true;
        }
    }

    public bool HasPower() {
        // isActiveAndEnabled makes a disabled or inactive generator report no power even when both
        // flags are set.
        return isGenerating && hasPower && isActiveAndEnabled;
    }

    public void UpdateStatus() {
        if (DEBUG_LOG) {
            Debug.Log("PowerGenerator UpdateStatus. isGenerating=" + isGenerating);
        }
        hasPower = Switchable.IsSwitchedOn(this);
    }

    void Update() {
        if (sprite != null) {
            var startColor = isGenerating ? Color.yellow : Color.black;
            if (sprite.color != startColor) {
                sprite.color = startColor;
                // Resplit only runs when the color actually changes, not every frame.
                sprite.GetComponent<SplittableMesh>().DynamicResplit();
            }
        }
    }
}
