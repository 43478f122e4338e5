/*
 * Fails the running automated test with the name of the first critter found stuck, checked in all
 * three update loops, then disables itself so only one failure is reported.
 */
using UnityEngine;

public class AssertCrittersNotGetStuck : MonoBehaviour
{
    void Check() {
        foreach (WalkyDude dude in ObjectRegistry.allCritters) {
            if (dude.isStuck || dude.currentState == dude.stuckState) {
                AutoTestRunner.Fail("Critter got stuck (" + dude.name + ")");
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
