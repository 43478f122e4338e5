/*
 * Per-scene test setup. In Awake it optionally skips the intro by marking the level config as a
 * retry, disables the death sequence, and sets time scale to its own speedup times the runner's.
 * Start waits for the tutorial and intro to finish plus two seconds, then starts the clock for
 * Update's timed pass and fail checks. If enabled, it also passes the test once the game reports
 * winning.
 */
using System.Collections;
using UnityEngine;

public class TestConfig : MonoBehaviour
{
    public bool disableDeathSequence = true;

    public bool skipGameIntro;
    public float timeSpeedup = 1f;

    public float passAfterSeconds;

    public float failAfterSeconds;

    public bool passIfCrittersReachShip = true;

    public float winWaitTime = 1f;

    float testStartTime;

    bool hasStarted;

    void Awake()
    {
        if (skipGameIntro)
        {
            GameController.levelConfig = new GameController.LevelConfig();
            GameController.levelConfig.isRetry = true;
        }

        if (disableDeathSequence)
        {
            GameController.instance.disableDeathSequence = true;
        }

        Time.timeScale = timeSpeedup * AutoTestRunner.TimeScaler;
    }

    IEnumerator Start()
    {
        //wait for level to start
        while (GameController.instance.tutorialRunning || GameController.instance.introSequenceRunning)
        {
            yield return null;
        }

        yield return new WaitForSeconds(2f);

        hasStarted = true;
        testStartTime = Time.time;

        while (true)
        {
            if (passIfCrittersReachShip)
            {
                if (GameController.instance.winning)
                {
                    //waiting a second as well just so all the assert checks have a moment to trigger. This reduces false passes of test
                    yield return new WaitForSeconds(winWaitTime);
                    AutoTestRunner.Pass();
                    yield break;
                }
            }
            yield return null;
        }
    }

    void Update()
    {
        if (!hasStarted) return;

        // A limit of zero or less turns that timer off; times are measured from when the test
        // clock started, not from scene load.
        if (passAfterSeconds > 0f && Time.time - testStartTime > passAfterSeconds)
            AutoTestRunner.Pass();

        if(failAfterSeconds > 0f && Time.time - testStartTime > failAfterSeconds)
            AutoTestRunner.Fail();
    }
}
