/*
 * Shows the disabled anim on entry and does nothing per frame.
 */
using UnityEngine;

public class CritterUnpoweredState : CritterAIState
{
    public override void Enter()
    {
        dude.brent.PlayAnimation ("disabled");
    }
    
    public override void Update()
    {

    }
}
