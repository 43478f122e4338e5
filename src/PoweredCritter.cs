/*
 * Drives a WalkyDude from a power supply: each frame currentCharge moves toward 1 at chargeSpeed
 * while hasPower is set and toward 0 at dischargeSpeed otherwise, and that charge sets the
 * critter's power level, a charge animation and sound parameters. Rising above zero starts the
 * gauge sound; falling back to zero unpowers the critter, puts it in the unpowered state and stops
 * the gauge. SetPower is how power sources switch it, and a dead critter lets go of its tether
 * wire.
 */
using UnityEngine;
using Spine.Unity;
using Spine;

public class PoweredCritter : MonoBehaviour, IPowerReceiver
{
    public WalkyDude dude;
    public float chargeSpeed = 1f;
    public float dischargeSpeed = 0.5f;
    public Collider2D laserCollider;
    public SkeletonAnimation spineAnim;
    private TrackEntry chargeAnimTrack;
    public string chargeAnim;
    public float currentCharge;
    public bool hasPower;
    public CritterUnpoweredState unpoweredState;
    public PowerWire tetherWire;
    private WalkyDude.Direction currentDirection;
    public TatSoundObject turnSound;
    private float lastTurnSoundTime = -1f;
    private TatInstance gaugeLoop;
    private TatInstance moveLoop;
    public TatSoundObject moveAudio;
    public TatSoundObject gaugeAudio;
    public TatSoundObject moveStartAudio;

    void Start()
    {
        unpoweredState = new CritterUnpoweredState();
        dude.InitState(unpoweredState);
        if (!hasPower) {
            dude.skipBeginLevelStateChange = true;
            dude.SetState(unpoweredState);
        }
        // Update overwrites this track's time every frame from the charge, so the animation shows
        // the charge level rather than playing.
        chargeAnimTrack = spineAnim.state.SetAnimation(2, chargeAnim, true);
        moveLoop = this.SFXTriggerTracked(moveAudio);
        currentDirection = dude.direction;
        lastTurnSoundTime = Time.time;
    }

    void Update()
    {
        var prev = currentCharge;
        if (hasPower) {
            // MoveTowards steps linearly and stops at the target: with chargeSpeed 1 a charge from
            // 0 to 1 takes one second, and with dischargeSpeed 0.5 draining from 1 takes two.
            currentCharge = Mathf.MoveTowards(currentCharge, 1f, chargeSpeed * Time.deltaTime);
        }
        else {
            currentCharge = Mathf.MoveTowards(currentCharge, 0f, dischargeSpeed * Time.deltaTime);
        }
        dude.powerLevel = currentCharge;
        // Capped at 0.999 so a full charge sits just short of the end: EndTime 2 and charge 1 give
        // time 1.998.
        chargeAnimTrack.Time = chargeAnimTrack.EndTime * Mathf.Min(0.999f, currentCharge);
        if (currentCharge > 0f && prev <= 0f) {
            OnPowerStart();
        }
        OnPowerUpdate();
        // Both transitions compare with prev, so start and stop each run once per crossing rather
        // than every frame spent at zero.
        if (currentCharge <= 0f && prev > 0f) {
            dude.SetPowered(false);
            dude.SetState(unpoweredState);
            OnPowerStop();
        }
        if (dude.isDead && tetherWire != null) {
            tetherWire.rope.DetachEndpoint();
            tetherWire.receiver = null;
            tetherWire = null;
        }
        if (dude.direction != currentDirection) {
            // The turn sound plays at most once per 0.1 seconds, but the new direction is recorded
            // either way.
            if (Time.time - lastTurnSoundTime > 0.1f) {
                dude.brent.SFXTrigger(turnSound);
                lastTurnSoundTime = Time.time;
            }
            currentDirection = dude.direction;
        }
    }

    public void SetPower(bool val)
    {
        // Only a change from off to on makes the critter powered and walking; repeated true calls
        // just keep hasPower set.
        if (!hasPower && val) {
            dude.SetPowered(true);
            dude.Walk();
        }
        hasPower = val;
    }

    void OnPowerStart()
    {
        gaugeLoop = this.SFXTriggerTracked(gaugeAudio);
        this.SFXTrigger(moveStartAudio);
    }

    void OnPowerUpdate()
    {
        if (moveLoop != null) {
            // Horizontal speed as a share of maxSpeed: velocity.x of -3 with maxSpeed 6 gives 0.5.
            moveLoop.InputParameter01 = Mathf.Clamp01(Mathf.Abs(dude.body.velocity.x) / dude.maxSpeed);
        }
        if (gaugeLoop != null) {
            gaugeLoop.InputParameter01 = currentCharge;
        }
    }

    void OnPowerStop()
    {
        // gaugeLoop is missing when the charge started above zero or the sound is unset.
        if (gaugeLoop != null) {
            gaugeLoop.Stop();
            gaugeLoop = null;
        }
    }
}
