/*
 * Polls every registered critter in Update, LateUpdate and FixedUpdate and passes the running
 * automated test on the first stuck one it finds, then disables itself so the checks stop.
 */
using UnityEngine;

public class AssertCrittersGetStuck : MonoBehaviour
{
    void Check() {
        foreach (WalkyDude dude in ObjectRegistry.allCritters) {
            if (dude.isStuck || dude.currentState == dude.stuckState) {
                AutoTestRunner.Pass();
                enabled = false;
                return;
            }
        }
    }

    void Update()
    {
        Check();
    }

    void LateUpdate()
    {
        Check();
    }

    void FixedUpdate()
    {
        Check();
    }
}
