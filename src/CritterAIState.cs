/*
 * Base for critter behaviours: SetDude binds the WalkyDude and caches its config, subclasses
 * override the empty Enter, ReEnter, update and Exit hooks, and IsCurrentAnimDone checks Spine
 * track 0.
 */
using UnityEngine;
using Spine.Unity;

public class CritterAIState
{
    public WalkyDude dude;
    public WalkyDudeConfig config;

    public void SetDude(WalkyDude dude)
    {
        this.dude = dude;
        this.config = dude.config;
    }

    virtual public void Enter() {}
    virtual public void ReEnter() {}

    virtual public void Update() {}
    virtual public void FixedUpdate() {}
    virtual public void LateUpdate() {}

    virtual public void Exit() {}

    protected bool IsCurrentAnimDone()
    {
        Spine.TrackEntry track = dude.brent.state.GetCurrent(0);
        return (track == null || track.Time >= track.EndTime);
    }
}
