/*
 * Walks a critter horizontally to targetPos. Enter starts the looping walk animation, applies
 * speedScaler and records which side the target lies on. Each Update then drives the left or right
 * motor until that side flips, snaps x to the target and calls onComplete, or otherwise a long
 * Wait. Exit restores the speed scaler to 1.
 */
using UnityEngine;

public class CritterGotoPointState : CritterAIState
{
    public Vector3 targetPos;
    float directionSign;
    public System.Action onComplete;
    public float speedScaler = 1f;

    public override void Enter ()
    {

        RefreshAnimation();

        dude.customSpeedScaler = speedScaler;
        
        Vector2 dir = targetPos - dude.xform.position;
        directionSign = Mathf.Sign(dir.x);
    }

    public override void Exit()
    {
        base.Exit();
        dude.customSpeedScaler = 1f;
    }

    public void RefreshAnimation()
    {
        Extensions.PlayAnimation(dude.brent, "walk", true, 1);
        UpdateAnimation();
    }

    public override void Update()
    {
        UpdateAnimation();

        dude.rightMotor = dude.leftMotor = false;

        Vector2 dir = targetPos - dude.xform.position;
        // Overshoot test: with directionSign +1 from Enter, dir.x turning negative means the
        // critter has passed targetPos.x.
        if(Mathf.Sign(dir.x) != directionSign)
        {
            dude.xform.position = dude.xform.position.SetX(targetPos.x);
            dude.body.velocity = Vector2.zero;

            if(onComplete != null)
                onComplete();
            else
                dude.Wait(999999);
        }
        else
        {
            // go that way
            if(dir.x > 0)
                dude.rightMotor = true;
            else
                dude.leftMotor = true;
        }
    }

    void UpdateAnimation()
    {
        Spine.TrackEntry track = dude.brent.state.GetCurrent(0);
        if(track != null)
        {
            // Walk playback speed follows body speed, capped at animationWalkScalerMAX.
            track.TimeScale = Mathf.Min(dude.body.velocity.magnitude * dude.animationWalkScaler, dude.animationWalkScalerMAX);
        }
    }
}
