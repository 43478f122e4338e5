/*
 * Activates a list of inactive objects over several frames: each Update turns on objects from the
 * end of the list until loadFrameThreshold seconds of real time have passed, or just one when
 * forceSingleFrames is set. Once the list is empty it waits one more frame, sends PostWakeupStart
 * to each OnCompleteHandlers object, and deactivates its own GameObject.
 */
using UnityEngine;
using System.Collections.Generic;


public class SceneWakerUpper : MonoBehaviour
{
    public GameObject[] OnCompleteHandlers;
    public bool forceSingleFrames;

    //the objects to make active
    public GameObject[] deactivatedObjects;

    public GameObject[] activateObjectsOnBuild;

    public List<GameObject> excludedObjects;

    public bool isBuilt;

    private FastList<GameObject> deactivatedObjectsList;

    private int numActivationPasses;

    private bool frameDelay;

    public float loadFrameThreshold = .05f;

    void Awake()
    {
        if (isBuilt) {
            // Only a built scene wakes deactivatedObjects; otherwise the list starts empty and
            // Update just completes after the one-frame wait.
            deactivatedObjectsList = new FastList<GameObject>(ref deactivatedObjects);
            numActivationPasses = 1;
            enabled = true; 
        }
        else {
            deactivatedObjectsList = new FastList<GameObject>(0);
            enabled = true; 
        }
    }

    void Start()
    {
        // With nothing to wake, completion runs at Start, before any Update.
        if (deactivatedObjects == null || deactivatedObjects.Length == 0) {
            HandleOnComplete();
        }
    }

    void HandleOnComplete()
    {
        foreach (GameObject go in OnCompleteHandlers) {
            go.SendMessage("PostWakeupStart", SendMessageOptions.DontRequireReceiver);
        }
        gameObject.SetActive(false);
    }

    void Update()
    {
        if (deactivatedObjectsList.length == 0) {
            if (!frameDelay) {
                frameDelay = true;
                return;
            }
            HandleOnComplete();
            return;
        }
        float prevTime = Time.realtimeSinceStartup;

        while (deactivatedObjectsList.length > 0) {

            GameObject go = deactivatedObjectsList.Pop();
            deactivatedObjectsList[deactivatedObjectsList.length] = null;
            go.SetActive(true);

            float deltaTimePerFrame = Time.realtimeSinceStartup - prevTime;

            // The object that crosses the threshold is still activated and the loop stops after
            // it: with 0.05, objects keep turning on within one frame until their total real time
            // passes 50 ms.
            if (deltaTimePerFrame > loadFrameThreshold || forceSingleFrames) {
                numActivationPasses ++;
                break;
            }
        }
    }
}
