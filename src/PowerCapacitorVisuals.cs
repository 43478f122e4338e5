/*
 * Shows a PowerCapacitor's charge through a Spine animation and sound. Update polls the charge
 * each frame and passes it to SweetChargingSound. It only rebuilds the animation when the value
 * has changed since the last frame.
 */
using UnityEngine;
using Spine.Unity;

public class PowerCapacitorVisuals : MonoBehaviour {

    public PowerCapacitor capacitor;
    public bool fromLeft = true;
    public SplittableMesh splittableMesh;
    public SkeletonAnimation spineAnim;
    SweetChargingSound chargingSound;
    float oldCharge = -1;

    const string CHARGE_LEFT_ANIM = "charge_fromLeft";
    const string CHARGE_LEFT_LOOP_ANIM = "charge_fromLeft_loop";
    const string CHARGE_RIGHT_ANIM = "charge_fromRight";
    const string CHARGE_RIGHT_LOOP_ANIM = "charge_fromRight_loop";
    const string DISABLED_ANIM = "disabled";

    void Start()
    {
        chargingSound = new SweetChargingSound();
        chargingSound.Init(capacitor.charge, splittableMesh.transform);

        oldCharge = capacitor.charge;
        UpdateVisuals();
    }

    void Update()
    {
        chargingSound.Update(capacitor.charge);

        if (oldCharge != capacitor.charge)
        {
            UpdateVisuals();
            oldCharge = capacitor.charge;
        }
    }

    void UpdateVisuals()
    {
        if (capacitor.charge == 0)
        {
            spineAnim.PlayAnimation(DISABLED_ANIM, false);
        }
        else if (capacitor.charge < 1)
        {
            // Partial charge scrubs a non-looping animation on track 0 with TimeScale 0, so the
            // pose follows the charge rather than time.
            var chargeAnim = spineAnim.state.GetCurrent(0);

            string name = this.fromLeft == true ? CHARGE_LEFT_ANIM : CHARGE_RIGHT_ANIM;
            if (chargeAnim == null || chargeAnim.Animation.Name != name)
            {
                chargeAnim = spineAnim.state.SetAnimation(0, name, false);
                chargeAnim.TimeScale = 0;
            }

            // Example: charge 0.25 on a 2-second animation shows the frame at 0.5 seconds.
            chargeAnim.Time = capacitor.charge * chargeAnim.Animation.Duration;
        }
        else if (capacitor.charge >= 1)
        {
            spineAnim.PlayAnimation(fromLeft == true ? CHARGE_LEFT_LOOP_ANIM : CHARGE_RIGHT_LOOP_ANIM, true); 
        }
    }
}

/// <summary>
/// Turns a 0..1 value into sound: a tracked loop while the value is strictly between the ends, and
/// a one-shot when it reaches 0 or 1.
/// </summary>
public class SweetChargingSound
{
    private float prevValue;
    TatInstance loop;
    Transform target;

    public void Init(float initialValue, Transform target)
    {
        this.prevValue = initialValue;
        this.target = target;
    }

    public void Update(float value)
    {
        // Unchanged values do nothing, so a full or empty capacitor plays its one-shot once until
        // the value moves again.
        if (value == prevValue)
        {
            return;
        }

        if (value <= 0)
        {
            StopLoop();
            AudioLibrary.sfxPoint(AudioLibrary.instance.capacitorEmpty, target, -1);
        }
        else if (value >= 1)
        {
            StopLoop();
            AudioLibrary.sfxPoint(AudioLibrary.instance.capacitorFilled, target, -1);
        }
        else if (loop == null)
        {
            StartLoop();
        }

        if (loop != null)
        {
            // The loop's parameter follows the value; at 0 or 1 the loop has already been stopped.
            loop.InputParameter01 = value;
        }

        prevValue = value;
    }

    void StartLoop()
    {
        loop = AudioLibrary.sfxTracked(AudioLibrary.instance.capacitorFillLoop, target);
    }

    void StopLoop()
    {
        if (loop != null)
        {
            loop.Stop(Globals.instance.rtpcFadeoutDefault);
            loop = null;
        }
    }
}
