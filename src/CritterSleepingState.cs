/*
 * Keeps a critter asleep and untrackable until it is woken. Each Update wakes it when another
 * friendly critter that is walking comes within wakeupDistance, or when no other critter is awake
 * and it is the one farthest from the spaceship. WakeUp works only once; it plays standup, then
 * starts the level and walks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CritterSleepingState : CritterAIState
{
    bool sleeping;
    
    public override void Enter()
    {
        dude.brent.state.ClearTracks();
        
        dude.brent.PlayAnimation ("idle_sleeping");
        dude.leftMotor = false;
        dude.rightMotor = false;
        dude.body.velocity = Vector2.zero;

        dude.canBeTracked = false;
        sleeping = true;
    }

    public override void Exit()
    {
        dude.canBeTracked = true;
    }

    public override void Update()
    {
        if(!sleeping)
            return;
        
        // Counts other critters that are not sleeping, whatever their state; only walking ones can
        // wake it by distance.
        int wakeTrackers = 0;
        var critterList = ObjectRegistry.friendlyCritters;            
        for(int i = 0; i < critterList.Count; ++i)
        {
            var track = critterList[i];
            if(track == dude)
                continue;
                
            if(track.currentState is CritterSleepingState)
                continue;
                
            wakeTrackers++;
            
            if(track.currentState != track.walkState)
                continue;
                
            // Squared distances avoid a square root: a wakeupDistance of 3 wakes within 9 squared
            // units.
            if(Vector2.SqrMagnitude(track.xform.position - dude.xform.position) > config.wakeupDistance * config.wakeupDistance)
                continue;
            
            // Later calls in this loop do nothing, since WakeUp clears sleeping.
            WakeUp();
        }
        
        // With no other critters the count is zero, so a lone sleeper wakes.
        if(wakeTrackers <= 0 && IsFarthestDudeAway())
        {
            Debug.Log(dude.name + " is farthest away from ship and nobody is awake. wake up!", dude);
            WakeUp();
        }
    }
    
    public bool IsFarthestDudeAway()
    {
        var critterList = ObjectRegistry.friendlyCritters;                    
        var farthestDude = dude;
        var shipPos = GameController.instance.spaceship.xform.position;
        for(int i = 0; i < critterList.Count; ++i)
        {
            var crit = critterList[i];
            if(crit == dude)
                continue;
                
            // Only a strictly greater distance replaces the current pick, so on a tie this critter
            // still counts as farthest.
            if(Vector2.Distance(crit.xform.position, shipPos) > Vector2.Distance(farthestDude.xform.position, shipPos))
            {
                farthestDude = crit;
            }
        }
        
        return farthestDude == dude;
    }
    
    public void WakeUp()
    {
        if(!sleeping)
            return;
            
        sleeping = false;
        dude.StartCoroutine(WakeUpSequence());
    }
    
    IEnumerator WakeUpSequence()
    {
        dude.brent.PlayAnimation ("standup", loop: false);
        
        // Checks once a frame until standup ends.
        while(!IsCurrentAnimDone())
        {
            yield return null;
        }
        
        dude.BeginLevel();
        dude.SetState(dude.walkState);
    }
}
