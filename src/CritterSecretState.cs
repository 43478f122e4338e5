/*
 * Throws the critter into a free bouncing roll. Enter saves its drag, angular drag and material,
 * removes drag and rotation limits, and applies a random launch and spin; Exit restores them and
 * tweens it upright. Update returns to walking once speed falls below 1.
 */
using UnityEngine;

public class CritterSecretState : CritterAIState
{
    float oldAngularDrag;
    float oldDrag;
    PhysicsMaterial2D oldPhysMat;
    PhysicsMaterial2D bouncyPhysMat;
    
    public void ActivateSecret()
    {
        dude.SetState(this);
    }

    public override void Enter()
    {
        oldAngularDrag = dude.body.angularDrag;
        oldDrag = dude.body.drag;
        oldPhysMat = dude.circleCollider.sharedMaterial;
        
        dude.brent.PlayAnimation ("idle");
        dude.leftMotor = false;
        dude.rightMotor = false;
        dude.body.constraints = RigidbodyConstraints2D.None;
        dude.body.drag = 0;
        dude.body.angularDrag = 0;

        // Made once on the first entry and reused, with bounciness 0.75 and friction 0.3.
        dude.isRolling = true;
        // One material per critter, made on the first entry, with bounciness 0.75 and friction 0.3.
        if (bouncyPhysMat == null)
            bouncyPhysMat = new PhysicsMaterial2D() { bounciness = 0.75f, friction = 0.3f };
        dude.circleCollider.sharedMaterial = bouncyPhysMat;
        dude.isOnGround = false;
        // The direction is up, tilted by at most 45 degrees either way since x is in [-1, 1] and y
        // is 1, and the impulse is 2 to 3 long.
        dude.body.AddForce(new Vector2(Random.Range(-1f, 1f), 1f).normalized * Random.Range(2f, 3f), ForceMode2D.Impulse);
        dude.body.AddTorque(UnityEngine.Random.Range(.4f, .6f) * MathUtil.RandomSign(),ForceMode2D.Impulse);
    }
    
    public override void Exit()
    {
        base.Exit();
        
        dude.body.drag = oldDrag;
        dude.body.angularDrag = oldAngularDrag;
        dude.circleCollider.sharedMaterial = oldPhysMat;
        dude.body.angularVelocity = 0;
        dude.body.constraints = RigidbodyConstraints2D.FreezeRotation;
        
        // Rotation is frozen again, so the half-second tween brings the critter back upright.
        Go.to(dude.xform, .5f, Go.GetConfig.rotation(Quaternion.identity, false));
    }
    
    public override void Update()
    {
        // A squared speed below 1 is the same as a speed below 1.
        if (dude.body.velocity.sqrMagnitude < 1)
        {
            dude.SetState(dude.walkState);
        }
    }
}
