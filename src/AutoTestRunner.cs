/*
 * Runs a list of test scenes in order and survives scene loads, so each scene's TestConfig can
 * report back through the static Pass and Fail calls, which advance to the next scene. After the
 * last scene it either stops or, when looping, counts a loop and restarts from the first. From the
 * second loop on, TimeScaler raises the speed. Without a runner, the static calls only log.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class AutoTestRunner : MonoBehaviour
{
    static AutoTestRunner instance;

    public List<string> scenes;

    [InspectorReadOnly]
    public List<string> failedTests;

    public bool enableLogging;
    public int testsPassed;
    public int testsFailed;
    public int numLoops;
    public bool loopTests = true;

    public float speedupPerLoop = 0.5f;

    public float defaultSpeed = 1f;
    public float maxSpeed = 3f;
    public float speedMultiplier = 1f;
    /// <summary>
    /// Example: defaultSpeed 1, speedupPerLoop 0.5, multiplier 1 and max 3 give 1 on the first pass
    /// and 1.5 on every later loop. The speedup does not grow with further loops, and without a
    /// runner the scale is 1.
    /// </summary>
    public static float TimeScaler => instance == null ? 1f : Mathf.Min(
        instance.maxSpeed, 
        (instance.numLoops > 0 ? instance.defaultSpeed + instance.speedupPerLoop : instance.defaultSpeed)
        *instance.speedMultiplier);

    int currentTest = -1;

    void Awake()
    {
        instance = this;

        DontDestroyOnLoad(gameObject);

        StartTests();
    }

    public void StartTests()
    {
        currentTest = -1;
        NextTest();
    }

    public void NextTest()
    {
        currentTest++;

        if (currentTest >= scenes.Count)
        {
            if (enableLogging)
                Debug.Log("ALL TESTS COMPLETE");

            if (loopTests)
            {
                numLoops++;
                currentTest = 0;
            }
            else
            {
                return;
            }
        }

        if (enableLogging)
            Debug.Log("Testing " + scenes[currentTest]);

        SceneManager.LoadScene(scenes[currentTest]);
    }

    public void FailTest(string reason)
    {
        Debug.LogError("Test Failed: " + scenes[currentTest] + ". Reason: " + reason);

        failedTests.Add(scenes[currentTest]);

        testsFailed++;

        NextTest();
    }

    public void PassTest()
    {
        instance.testsPassed++;
        instance.NextTest();
    }

    public static void Fail(string reason = "")
    {
        if (instance == null)
        { Debug.LogError("Test Failed: " + reason); return; }

        instance.FailTest(reason);
    }

    public static void Pass()
    {
        if(instance == null || instance.enableLogging)
            Debug.Log("Test Passed.");

        if (instance == null) return;

        instance.PassTest();
    }
}
