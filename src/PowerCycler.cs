/*
 * Drives an on/off power signal from an animation curve sampled over the time since Awake, scaled
 * by speed; the output is on while the curve reads 0.5 or more.
 */
using UnityEngine;

public class PowerCycler : MonoBehaviour, IPowerSource {

	public AnimationCurve powerCycle;

    bool hasPower;
    float startTime;

    public float speed = 1;

    void Awake() {
        startTime = Time.time;
    }

    void Update() {
        hasPower = powerCycle.Evaluate((Time.time - startTime) * speed) >= 0.5f;
    }

    public bool HasPower() {
        return hasPower;
    }

}
