/*
 * Plays one anim on a halted critter and, for a non-looping anim with a return state, switches to
 * that state once the anim ends or its track is cleared.
 */
using UnityEngine;
using Spine;

public class CritterPlayAnimState : CritterAIState
{
    public string animName;
    public CritterAIState returnState;
    public bool loop;
    
    public void PlayAnim(string anim, CritterAIState returnState)
    {
        this.animName = anim;
        this.loop = false;
        this.returnState = returnState;
        dude.SetState(this);
    }
    
    /// <summary>
    /// This overload leaves returnState as an earlier call set it, so a non-looping anim started
    /// here may return to that older state.
    /// </summary>
    public void PlayAnim(string anim, bool loop)
    {
        this.animName = anim;
        this.loop = loop;
        dude.SetState(this);
    }
    
    public override void Enter()
    {
        dude.brent.PlayAnimation(animName, loop);
        
        dude.leftMotor = false;
        dude.rightMotor = false;
        dude.body.velocity = Vector2.zero;
    }
    
    public override void ReEnter()
    {
        Enter();
    }
    
    public override void Update()
    {
        var trackItem = dude.brent.state.GetCurrent (0);
        if (loop == false)
        {

            if(trackItem == null || trackItem.Time >= trackItem.EndTime)
            {
                // With no return state the critter stays here, holding the finished anim.
                if (returnState != null)
                    dude.SetState(returnState);
            }
        }
    }
}
