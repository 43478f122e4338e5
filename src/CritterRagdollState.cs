/*
 * Lets a critter tumble freely. Enter unfreezes rotation, swaps to the ragdoll material and gives
 * a random spin; Update returns to walking once the critter is slow, grounded or in water, nearly
 * level, and past a minimum time. Exit restores the ground or water material and freezes rotation.
 */
using UnityEngine;

public class CritterRagdollState : CritterAIState
{
    float enterTime;
    
    public void GoRagdoll()
    {
        dude.SetState(this);
    }

    public override void Enter()
    {
        enterTime = Time.time;
        
        if (dude.brent.HasAnimation("idle_side"))
            dude.brent.PlayAnimation("idle_side");
        else
            dude.brent.PlayAnimation ("idle");
        
        dude.leftMotor = false;
        dude.rightMotor = false;
        dude.body.constraints = RigidbodyConstraints2D.None;

        dude.circleCollider.sharedMaterial = dude.config.ragdollPhysicsMaterial;

        dude.isOnGround = false;
        dude.isRolling = true;

        // The spin impulse is 0.02 to 0.05 with a random sign.
        dude.body.AddTorque(UnityEngine.Random.Range(.02f, .05f) * MathUtil.RandomSign(),ForceMode2D.Impulse);
    }

    public override void Exit()
    {
        base.Exit();

        if (dude.isInWater) {
            dude.circleCollider.sharedMaterial = dude.config.waterPhysicsMaterial;
        }
        else
        {
            dude.circleCollider.sharedMaterial = dude.config.normalPhysicsMaterial;
		}
        
        dude.isRolling = false;
        dude.body.constraints = RigidbodyConstraints2D.FreezeRotation;
    }
    
    public override void Update()
    {
        // Squared speed is compared directly, so freefallRecoveryVelocity is in squared units:
        // 0.25 means a speed below 0.5.
        if (dude.body.velocity.sqrMagnitude < dude.config.freefallRecoveryVelocity)
        {
            if (dude.isOnGround || dude.isInWater) {
                if (Mathf.Abs (dude.floorAngle) < dude.config.ragdollRecoveryAngle)
                {
                    // All four checks must pass in the same frame.
                    if (Time.time - enterTime > dude.config.freefallMinimumTime)
                    {
                        dude.SetState (dude.walkState);
                    }
                }
            }
        }
    }
}
