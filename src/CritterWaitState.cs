using System;
using UnityEngine;

public class CritterWaitState : CritterAIState
{
    public float time;    
    public Action callback;
    
    public override void Enter()
    {
        dude.brent.PlayAnimation ("idle", fps: 1.5f);
    }
    
    public override void Update()
    {
        // A time of zero or less on entry means the callback never runs.
        if (time > 0)
        {
            time -= Time.deltaTime;
            if (time <= 0)
            {
                time = 0;
                if (callback != null)
                {
                    callback();
                    // Cleared after the call so it runs only once.
                    callback = null;
                }
                else
                {
                    Debug.LogWarning("Critter stuck in wait state. Probably shouldn't happen.");
                }
            }
        }
    }
}
