/*
 * Holds a critter in a start pose until the level starts, then gets it up and starts its level.
 * Enter picks a random start anim and jumps to a random point in it. OnLevelStart arms two
 * countdowns, a short one for the getting-up transition and a longer one for BeginLevel. Update
 * runs both countdowns and, the first time the critter is in water, swaps to a water start anim.
 * Spine events are ignored from the transition until BeginLevel turns them back on.
 */
using Spine.Unity;
using System.Collections.Generic;
using UnityEngine;

public class CritterLevelStartState : CritterAIState
{
    string startAnim;
    float transitionCountdown;

    private bool _enteredWater;
    public float countdown = 99999f;

    public override void Enter()
    {
        // A huge countdown keeps BeginLevel from firing until OnLevelStart replaces it, and a zero
        // transition countdown keeps RunTransition idle.
        countdown = 9999f;
        transitionCountdown = 0f;

        startAnim = PickStartAnim(dude.levelStartAnims);
        
        // play start anim
        dude.brent.state.ClearTrack (0);
        dude.brent.PlayAnimation (startAnim);

        var trackItem = dude.brent.state.GetCurrent (0);
        // Starting at a random point keeps critters out of sync: Random.value 0.4 on a 2 s anim
        // starts it at 0.8 s.
        trackItem.Time = trackItem.EndTime * Random.value;
    }

    /// <summary>
    /// Returns a random name from anims if the skeleton has that animation; an empty array or a
    /// missing name falls back to defaultLevelStartAnim, and a missing name also logs an error.
    /// </summary>
    string PickStartAnim(string[] anims)
    {
        if (anims.Length > 0)
        {
            string anim = anims[Random.Range(0, anims.Length)];
            if (dude.brent.skeleton.Data.FindAnimation (anim) != null)
                return anim;
                else
            Debug.LogError ("can't find start anim named '" + anim + "'");
        }
        return dude.defaultLevelStartAnim;
    }    

    public override void Update()
    {
        // _enteredWater makes this swap happen only the first time the critter is seen in water.
        if (_enteredWater == false && dude.isInWater) {
            _enteredWater = true;
			dude.brent.PlayAnimation (PickStartAnim (dude.levelStartWaterAnims));
        }
        
        if (countdown > 0) 
        {
            countdown -= Time.deltaTime;
            
            if (countdown <= 0)
                BeginLevel();
        }
        
        if (transitionCountdown > 0)
        {
            transitionCountdown -= Time.deltaTime;
            
            if (transitionCountdown <= 0)
                RunTransition();
        }
    }

    void BeginLevel()
    {
        dude.spineEvents.ignoreEvents = false;
        dude.BeginLevel();
    }
    
    public void OnLevelStart()
    {
        // With a delay of 2, BeginLevel fires at 3 s and the transition at a random 0 to 2 s, so
        // getting up comes before BeginLevel.
        float randomDelay = Globals.instance.critterRandomIntroDelay;

        // some extra time to get to the usual critter walk area
        countdown = 1.0f + randomDelay;

        // when in the cannon, wait random amount of time
        // then do getting up thing
        transitionCountdown = Random.value * randomDelay;
    }


#region TransitionAnims
    /// <summary>
    /// Maps a start pose to the anim that gets out of it; poses not listed use
    /// defaultLevelStartAnim.
    /// </summary>
    static Dictionary<string, string> transitions = new Dictionary<string, string>()
    {
        {"idle_sleeping", "standup"},
        {"idle_rock", "idle"}, 
        {"idle_sitting", "standup"},
        {"idle_headstand", "idle_headstand_flip"},
    };

    public void RunTransition()
    {
        if (dude.isInWater == false)
        {
            string transString = dude.defaultLevelStartAnim;
            if (transitions.ContainsKey(startAnim))
            {
                transString = transitions[startAnim];
            }

            dude.brent.PlayAnimation (transString, loop: false);

            // The finished transition stays on track 0 instead of being cleared, and events stay
            // off until BeginLevel.
            dude.brent.state.GetCurrent(0).clearOnComplete = false;
            dude.spineEvents.ignoreEvents = true;
        }

		// In water the pose is left alone, but the getup sound still plays.
		dude.SFXTrigger (dude.soundConfig.getup);
    }
    #endregion

    public override void Exit()
    {
    }
}
