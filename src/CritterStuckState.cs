using UnityEngine;

/// <summary>
/// Turns the critter round, then every half second tests its current heading and the opposite one
/// until a way is clear.
/// </summary>
public class CritterStuckState : CritterAIState
{
    float enterTime;
    float timeout;
    
    public override void Enter()
    {
        dude.PlayIdleAnim();
        enterTime = Time.time;

        // Turns first, so the first check after the pause tests the new heading.
        dude.FlipDirection();
        timeout = 0.5f;

    }
    
    public override void Update()
    {
        if (timeout > 0) {
            timeout -= Time.deltaTime;
        }
        else 
        {
            dude.ClearSensors();
            dude.CheckSensors(dude.DirectionScaler);
            if (dude.IsPathClear())
            {
                OnUnStuck();
            }
            else { //if we can go in the other direction
                dude.ClearSensors();
                // Probes the opposite heading without turning, and turns only if that way is
                // clear.
                dude.CheckSensors(dude.DirectionScaler * -1f);

                if (dude.IsPathClear())
                {
                    dude.FlipDirection();
                    timeout = 0.5f; //wait a bit before trying again
                }
                else //neither direction is ok, just wait
                {
                    timeout = 0.5f; //wait a bit before trying again
                }


            }

        }

    }
    
    void OnUnStuck()
    {
        dude.ClearSensors();
        dude.SetState(dude.walkState);
    }
}
