/*
 * Main walking behavior. Update scales the anim with speed, turns at bumps and cliffs, goes stuck
 * when both ways are blocked, slows to avoid stacking, then sets the motors. At an edge it tries
 * in order an escher crossing, a gap hop, a jump, a water or cannonball hop, edge balancing, and
 * last a turn. FixedUpdate hops when the hop sensor fires.
 */
using UnityEngine;

public class CritterWalkState : CritterAIState
{
    /// <summary>
    /// A one-shot request: the next RefreshAnimation starts the anim at trackTime, then clears it.
    /// </summary>
    public bool forceTrackTime;
    public float trackTime;
    public float timeInFreefall;
    
    public override void Enter()
    {
        RefreshAnimation();
        timeInFreefall = 0;
        dude.ClearSensors();
    }
    
    public void RefreshAnimation()
    {
        string walkAnim = dude.isInWater ? dude.swimAnimName : dude.walkAnimName;

        dude.brent.PlayAnimation (walkAnim);
        
        if(forceTrackTime)
        {
            forceTrackTime = false;
            
            var trackItem = dude.brent.state.GetCurrent (0);
            if(trackItem != null)
            {
                trackItem.Time = trackTime;
            }
        }
        else
        {
            var trackItem = dude.brent.state.GetCurrent(0);
            if (trackItem != null)
            {
                // Without a request the anim is pushed ahead by a random fraction: 0.3 on a 1 s
                // anim adds 0.3 s, so critters don't step in sync.
                trackItem.Time += (UnityEngine.Random.value) * trackItem.Animation.Duration;
            }
        }

        UpdateAnimation();
    }
    
    public override void Update()
    {
        UpdateAnimation();
        // Motors are cleared each frame and set again only by UpdateMotors, so stuck, freefall and
        // early returns leave them off this frame.
        dude.leftMotor = false;
        dude.rightMotor = false;

        if(dude.isStuck)
        {
            dude.ClearSensors();
            dude.SetState(dude.stuckState);
        }
        else if(dude.isOnGround == false && dude.isInWater == false)
        {
            timeInFreefall += Time.deltaTime;
        }
        else {
			
          timeInFreefall = 0;
          // A cliff counts only after the sensor has fired for the configured number of frames.
          bool clifSensor = dude.steepSlopeSensorCount >= config.steepSlopeSensorFrameThreshold;
          // A gap it can hop cancels the cliff turn.
          if (clifSensor && dude.canHopGaps && dude.CanHopGap())
          {
              clifSensor = false;
          }
          
          if (dude.bumpSensor || clifSensor)
          {
              if (dude.canEscherJump && dude.CrossEscherBridge())
              {
                  return;
              }
              
              dude.ClearSensors();
              dude.FlipDirection();
              // After flipping, the sensors are re-read in the new direction; blocked both ways
              // means stuck.
              dude.CheckSensors(dude.DirectionScaler);
              
              if (dude.IsPathClear() == false)
              {
                  dude.SetState(dude.stuckState);
                  return;
              }
          }
          
          // dont stack on same place
          PreventCritterOverlap();
          
          // DO MOVEMENT
          UpdateMotors();
          
          // JUMPING
          // Check if we should start jumping off edge
          if (dude.dropoffSensorCount >= config.edgeSensorFrameThreshold && dude.checkEdgeDropoffs)
          {
              // A successful crossing needs nothing more here.
              if (dude.canEscherJump && dude.CrossEscherBridge())
              {
              }
              else if (dude.canHopGaps && dude.CanHopGap())
              {
                  dude.SetState(dude.gapHopState);
              }
              else if (dude.jumpOffEdges)
              {
                dude.SetState(dude.jumpState);
              }
              else if (dude.isInWater || dude.CanDoCannonBall())
              {
                  dude.SetState(dude.gapHopState);
              }
              else if (dude.canEdgeBalance)
              {
                  dude.SetState(dude.edgeBalanceState);
              }
              else //if we have tried everything turn around
              {
                  dude.FlipDirection();
                  UpdateMotors();
              }
          }
        }
    }
    
    void UpdateMotors()
    {
        dude.leftMotor = dude.direction == WalkyDude.Direction.Left;
        dude.rightMotor = dude.direction == WalkyDude.Direction.Right;
    }
    
    void UpdateAnimation()
    {
        var trackItem = dude.brent.state.GetCurrent (0);
        if (trackItem != null) {
            // Example: speed 2, animationWalkScaler 0.5 and a max of 1.5 give min(1, 1.5) = 1,
            // times tapAnimSpeedup while tapSpeedScaler is above 1.
            float tapSpeedScaler = dude.tapSpeedScaler > 1 ? dude.tapAnimSpeedup : 1;
            trackItem.TimeScale = Mathf.Min(dude.body.velocity.magnitude * dude.animationWalkScaler, dude.animationWalkScalerMAX) * tapSpeedScaler;
        }
    }

	public override void FixedUpdate () {

        if(dude.hopSensor)
        {
            dude.Hop(dude.DirectionScaler);
        }
    }

    /// <summary>
    /// Sets overlapSpeedScaler to overlapSlowdown when another walking critter on the same side,
    /// facing the same way with the same maxSpeed, is close ahead; otherwise it goes back to 1.
    /// </summary>
    void PreventCritterOverlap()
    {
        var critterList = ObjectRegistry.friendlyCritters;
        if(dude.isEnemy)
        {
            critterList = ObjectRegistry.enemyCritters;
        }

        for(int i = 0; i < critterList.Count; ++i)
        {
            var track = critterList[i];
            if(track == dude)
                continue;

            if(track.direction != dude.direction)
                continue;

            if(track.currentState != track.walkState)
                continue;
                
            if(track.maxSpeed != dude.maxSpeed)
                continue;

            Vector2 diff = track.xform.position - dude.xform.position;
            // The squared distance is compared with overlapDistance as is, so that setting is in
            // squared units.
            if(diff.sqrMagnitude > config.overlapDistance)
                continue;

            // A positive diff.x puts the other critter on the right, which is behind a critter
            // moving left, and the reverse for the next check.
            if(diff.x > 0 && dude.DirectionScaler < 0f)
                continue;

            if(diff.x < 0 && dude.DirectionScaler > 0f)
                continue;

            // At equal x, if the other critter is already slowed this one keeps full speed, so
            // both don't slow.
            if(diff.x == 0 && track.overlapSpeedScaler < 1f)// this is to prevent critters getting stuck
                break;

            dude.overlapSpeedScaler = config.overlapSlowdown;
            return;
        }

        dude.overlapSpeedScaler = 1f;
    }
}
