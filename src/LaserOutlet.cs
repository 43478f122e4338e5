/*
 * Charges a power level while it receives power and drains it while it does not, switching an
 * attached Powered target on once full and off once unpowered. Update derives a state from
 * hasPower and powerLevel and reacts to changes in state and power with Spine animations. It also
 * scrubs a paused charge animation to show the level. IsBeamValid accepts only beams arriving
 * within inputAngleRange of the outlet's facing.
 */
using UnityEngine;
using Extensions = TatUtility.Extensions;
using Spine.Unity;
using Spine;

public class LaserOutlet : MonoBehaviour, IPowerSource, IPowerReceiver {
    public bool hasPower;
    public SkeletonAnimation spineAnim;
    SplittableMesh spittableMesh;

    public float powerLevel;
    State currentState;
    const string CHARGE_ANIM = "charge";
    const string CHARGE_LOOP_ANIM = "charge_loop";
    const string GLOW_LOOP_ANIM = "glow_loop";
    const string GLOW_END_ANIM = "glow_end";

    public float chargeSpeed = 1;
    public float dischargeSpeed = 1;
    [Tooltip("How many degrees off can the beam angle be, relative to where the outlet is facing. if 90 then only beams from the front are allowed.")]
    public float inputAngleRange = 70;
    public Powered powerTarget;

    SweetChargingSound chargingSound = new SweetChargingSound();

    public bool HasPower() {
        // Receiving power is not enough; the level must also be full.
        return hasPower && powerLevel >= 1f;
    }

    public void SetPower(bool val) {
        hasPower = val;
    }

    void Awake() {
        spittableMesh = spineAnim.GetComponent<SplittableMesh>();
        currentState = State.Unpowered;
        chargingSound.Init(powerLevel, spittableMesh.transform);
    }

    bool prevHadPower;

    void Update() {
        State oldState = currentState;
        if (hasPower) {
            if (powerLevel >= 1f) {
                currentState = State.Powered;
            }
            else {
                currentState = State.Charging;
                // Fills at chargeSpeed per second, so a chargeSpeed of 0.5 reaches full after 2
                // seconds. The state stays Charging on the frame the level reaches 1 and becomes
                // Powered on the next frame.
                powerLevel += chargeSpeed * Time.deltaTime;
                if (powerLevel > 1) {
                    powerLevel = 1f;
                }
            }
        }
        else {
            currentState = State.Unpowered;
            if (powerLevel > 0) {
                powerLevel -= dischargeSpeed * Time.deltaTime;
                if (powerLevel < 0) {
                    powerLevel = 0f;
                }
            }
        }

        // prevHadPower starts false, so receiving power on the first frame also starts the glow
        // loop.
        if (hasPower != prevHadPower) {
            if (hasPower) {
                spineAnim.state.SetAnimation(0, GLOW_LOOP_ANIM, true, 2f);
            }
            else {
                spineAnim.state.SetAnimation(0, GLOW_END_ANIM, false);
            }
        }

        if (oldState != currentState) {
            if (currentState == State.Powered) {
                if (powerTarget != null) {
                    powerTarget.SetPower(true);
                }
                spineAnim.state.SetAnimation(1, CHARGE_LOOP_ANIM, true);
            }
            else if (currentState == State.Unpowered) {
                if (powerTarget != null) {
                    powerTarget.SetPower(false);
                }
            }
        }

        // Track 1 shows the charge animation paused and positioned by hand: with powerLevel 0.25
        // and a 2 second animation, its time is 0.5 seconds. Leaving Powered puts this animation
        // back in place of the charge loop.
        if (currentState != State.Powered) {
            TrackEntry entry = spineAnim.state.GetCurrent(1);
            if (!(entry != null && entry.Animation.Name == CHARGE_ANIM)) {
                entry = spineAnim.state.SetAnimation(1, CHARGE_ANIM, false);
                entry.TimeScale = 0f;
            }
            entry.Time = powerLevel * entry.Animation.Duration;
        }

        chargingSound.Update(powerLevel);

        prevHadPower = hasPower;
    }

    public enum State {
        Unpowered, Charging, Powered
    }

    public bool IsBeamValid(BeamTurret turret, BeamTurret.BeamInstance beam) {
        float beamAngle = Extensions.VectorToDeg(beam.endPos - beam.startPos) + 90f;
        float outletAngle = transform.eulerAngles.z;
        // DeltaAngle gives the signed shortest difference, so with inputAngleRange 70 an outlet at
        // 30 degrees accepts beams above -40 and below 100 degrees.
        float diff = Mathf.DeltaAngle(outletAngle, beamAngle);
        return Mathf.Abs(diff) < inputAngleRange;
    }
}
