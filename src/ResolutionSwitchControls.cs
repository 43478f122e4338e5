/*
 * Lets the player step through ResolutionManager's resolution list, previewing each entry's label,
 * and applies the choice after a delay. Next and Prev wrap the index around the list and restart
 * the countdown at autoApplyDelay. Update counts down in real time and calls ApplyResolution when
 * the countdown reaches zero.
 */
using UnityEngine;

public class ResolutionSwitchControls : MonoBehaviour
{
    public tk2dTextMesh resolutionTextMesh;
    public float autoApplyDelay = 1.5f;

    public float switchTimeout;

    int resIndex;

    float lastTime;

    // Use this for initialization
    void Start()
    {
        ResolutionManager.Initialize();
        resIndex = ResolutionManager.CurrentResolutionIndex;

        UpdateCurrentResolution();
    }

    // Update is called once per frame
    void Update()
    {
        if (switchTimeout > 0f)
        {
            // Real time keeps the countdown moving while Time.timeScale is 0. lastTime is
            // refreshed every frame, so each pass subtracts only one frame's elapsed time.
            float deltaTime = Time.realtimeSinceStartup - lastTime;
            switchTimeout -= deltaTime;
            if (switchTimeout <= 0f)
            {
                ApplyResolution();
            }
        }

        lastTime = Time.realtimeSinceStartup;
    }

    public void UpdateCurrentResolution()
    {
        resolutionTextMesh.text = ResolutionManager.GetResolutionString(ResolutionManager.resolutionList[resIndex]);
    }

    public void NextResolution()
    {
        resIndex++;
        // Wrapping example: with four resolutions, index 3 goes to 0 here, and Prev takes index 0
        // back to 3.
        if (resIndex >= ResolutionManager.resolutionList.Length)
        {
            resIndex = 0;
        }
        UpdateCurrentResolution();

        switchTimeout = autoApplyDelay;
    }

    public void PrevResolution()
    {
        resIndex--;
        if (resIndex < 0)
        {
            resIndex = ResolutionManager.resolutionList.Length - 1;
        }
        UpdateCurrentResolution();

        switchTimeout = autoApplyDelay;
    }

    public bool HasTimeoutLeft
    {
        get
        {
            return switchTimeout > 0f;
        }
    }

    public bool ApplyResolution()
    {
        // Setting -1 stops the countdown. The method returns true only when the chosen index
        // differs from the current one and gets applied.
        switchTimeout = -1f;

        if (ResolutionManager.CurrentResolutionIndex != resIndex)
        {
            ResolutionManager.CurrentResolutionIndex = resIndex;
            return true;
        }

        return false;
    }

    public void ToggleFullscreen()
    {
        ResolutionManager.IsFullscreen = !ResolutionManager.IsFullscreen;
    }
}
