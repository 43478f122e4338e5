/*
 * Concrete critter behaviours built on CritterAIState. Each one drives a WalkyDude through one
 * action and usually hands control back to walking through dude.SetState or dude.Walk. The Escher
 * transfer moves the critter kinematically to a target tracked in unsplit space. Fall, jump and
 * gap hop watch body velocity, ground contact, timeouts and animation end. Electrocution tints and
 * kills the critter over config.electrocutionTime, cablecar rides it in a basket, attack dropkicks
 * queued targets, and edge balance chooses how to get past a ledge.
 */
using UnityEngine;
using System.Collections.Generic;
using Spine.Unity;

public class CritterEscherTransferState : CritterAIState
{
    public Vector3 targetPos;
    Vector3 targetUnsplitPos;

    Vector3 startPos;

    float countdownTime;
    float startTime = -1f;

    public override void Enter ()
    {
        // Collider and physics simulation are off so only MoveTowards moves the critter; Exit
        // turns both back on.
        dude.circleCollider.enabled = false;
        dude.body.simulated = false;
        dude.leftMotor = dude.rightMotor = false;
        dude.body.velocity = Vector2.zero;
        startPos = dude.xform.position;

        // The target is stored in unsplit space so Update can map it back through GetSplitPosition
        // each frame and follow the split geometry as it changes.
        targetUnsplitPos = GameController.instance.splitManager.GetUnsplitPosition(targetPos);

        startTime = Time.time;

        if(dude.brent.AnimationName != dude.walkAnimName)
        {
            Extensions.PlayAnimation(dude.brent, dude.walkAnimName, true, 1f);
        }

        dude.SFXTrigger(AudioLibrary.instance.escherDudeTransition);
    }

    public override void Update ()
    {
        targetPos = GameController.instance.splitManager.GetSplitPosition(targetUnsplitPos);

        float t = (Time.time - startTime) / 0.5f;

        // Moves at maxSpeed units per second and hands off through dude.Walk once within 0.01 of
        // the target.
        dude.xform.position = Vector3.MoveTowards(dude.xform.position, targetPos, dude.maxSpeed * Time.deltaTime);
        dude.worldObject.UpdateLocalOffset(targetPos - dude.xform.position);
        if(Vector3.Distance(dude.xform.position, targetPos) < 0.01f)
            dude.Walk();
    }

    public override void Exit()
    {
        dude.xform.position = GameController.instance.splitManager.GetSplitPosition(targetUnsplitPos);
        dude.circleCollider.enabled = true;
        dude.body.simulated = true;
    }
}

public class CritterFallState : CritterAIState
{
    public bool isFalling = true;
    public bool hasLanded = true;

    Vector2 prevVelocity;

    public override void Enter ()
    {
        isFalling = true;
        hasLanded = false;
        // delta in Update is measured against this velocity, recorded on entry.
        prevVelocity = dude.body.velocity;
        Extensions.PlayAnimation(dude.brent, "fall", true, config.fallAnimSpeed);
    }

    public override void Update ()
    {
        Vector2 velo = dude.body.velocity;
        Vector2 delta = velo - prevVelocity;

        // A rise in vertical velocity relative to entry is taken as the impact of touching down.
        // It counts only when the critter is on ground or in water.
        if(!hasLanded) {
            if(delta.y > 0) { // revert on jump out of box
                if(dude.isOnGround || dude.isInWater)
                {
                    if(!dude.isInWater)
                    {
                        // Harder impacts play the landing faster. For example, delta.y 5 with
                        // maxLandingImpactForce 10 and landingImpactAnimScaler 0.5 gives speed
                        // 1.25.
                        float animSpeedScaler = 1f + Mathf.Clamp01(Mathf.Abs(delta.y) / config.maxLandingImpactForce) * config.landingImpactAnimScaler;

                        Extensions.PlayAnimation(dude.brent, "land", false, animSpeedScaler);
                        hasLanded = true;

                        dude.LandSFX();
                    }
                    else
                    {
                        // YOU LAND IN WATE
                        dude.Walk();
                    }
                }
            }
        } else {
            // After landing, the critter waits for the land animation to end before walking.
            if(IsCurrentAnimDone()) {
                dude.SetState(dude.walkState);
            }
        }
    }
}

public class CritterJumpState : CritterAIState
{
    bool doJump;
    bool hasJumped;

    Vector2 prevVelocity;
    float jumpTime = -1f;

    public override void Enter ()
    {
        Extensions.PlayAnimation(dude.brent, "jump", false, 1f);
        dude.leftMotor = false;
        dude.rightMotor = false;
        dude.body.velocity = Vector2.zero;

        doJump = false;
        hasJumped = false;

        // Any Spine event on the skeleton triggers the jump; Exit must remove this handler, or it
        // keeps firing on later animations.
        dude.brent.state.Event += OnSpineEvent;
    }

    void OnSpineEvent(Spine.AnimationState state, int trackIndex, Spine.Event e)
    {
        doJump = true;
    }

    public override void Exit()
    {
        dude.brent.state.Event -= OnSpineEvent;
    }

    /// <summary>
    /// The jump is applied in the physics step after the event, and prevVelocity and jumpTime are
    /// recorded for Update.
    /// </summary>
    public override void FixedUpdate ()
    {
        if(doJump)
        {
            dude.Jump(dude.DirectionScaler);

            doJump = false;
            hasJumped = true;
            prevVelocity = dude.body.velocity;
            jumpTime = Time.time;

            dude.SFXTrigger(dude.soundConfig.jump);
        }
    }

    public override void Update ()
    {
        Vector2 velo = dude.body.velocity;
        Vector2 delta = velo - prevVelocity;

        if(!hasJumped)
        {
            // wait in our frame
        }
        else
        {
            // we're falling
            if(velo.y < -config.fallVelocity && IsCurrentAnimDone()) {
                // Switches to falling only once downward speed exceeds config.fallVelocity and the
                // jump animation has ended.
                dude.SetState(dude.fallState);
            }
            // in case we just get stuck
            else if(Time.time - jumpTime > 0.7f) {
                // A jump that never starts falling goes back to walking after 0.7 seconds.
                dude.SetState(dude.walkState);
            }
        }

        prevVelocity = velo;
    }
}

public class CritterGapHopState : CritterAIState
{
    bool doJump;
    bool hasLanded;
    bool hasJumped;
    bool isFalling;
    bool hasCrossedGap;

    float stateEnterTime;
    float timeoutTime;

    float stuckTime;

    public override void Enter ()
    {
        stateEnterTime = Time.time;

        dude.leftMotor = false;
        dude.rightMotor = false;
        dude.body.velocity = Vector2.zero;

        doJump = false;
        hasLanded = false;
        hasJumped = false;
        isFalling = false;
        hasCrossedGap = false;

        stuckTime = 0f;

        // Setting doJump here makes the first FixedUpdate perform the hop.
        doJump = true;
    }

    public override void Exit()
    {
    }

    public override void FixedUpdate ()
    {
        if(doJump)
        {
            dude.GapHop(dude.DirectionScaler);

            doJump = false;
            hasJumped = true;
            AudioLibrary.sfxPoint(dude.soundConfig.hop, dude.xform, -1);

            // For 0.1 seconds after leaving the ground, contact is not taken as landing.
            timeoutTime = 0.1f;

            if(!string.IsNullOrEmpty(dude.hopAnimName))
            {
                Extensions.PlayAnimation(dude.brent, dude.hopAnimName, true, dude.hopAnimTimeScale);
            }
        }
    }

    public override void Update ()
    {
        if(dude.isInWater)
        {
            dude.SetState(dude.walkState);
            return;
        }

        // check if we're stuck
        if(Time.time - stateEnterTime > 0.5f) {
            // After 0.5 seconds in the state, every frame with speed below about 0.63 adds to
            // stuckTime. The total is never reset within the state, so 0.2 seconds of slow frames,
            // even apart, switch to the stuck state.
            if(dude.body.velocity.sqrMagnitude < 0.4f) {
                stuckTime += Time.deltaTime;
            }

            if(stuckTime > 0.2f)
            {
                dude.SetState(dude.stuckState);
                return;
            }
        }

        // The gap counts as crossed once the critter leaves the ground; ForceGapCrossed lets other
        // code set this directly.
        if(!hasCrossedGap)
        {
            if(!dude.isOnGround)
                hasCrossedGap = true;
        }
        else if(!hasLanded) {
            if(timeoutTime > 0f)
            {
                timeoutTime -= Time.deltaTime;
            }
            else
            {
                if(dude.isOnGround) {
                    hasLanded = true;

                    // explicitly seed the walk animation time!!
                    dude.walkState.forceTrackTime = true;
                    // The walk animation resumes at hopAnimSyncTime so the step lines up with the
                    // hop.
                    dude.walkState.trackTime = dude.hopAnimSyncTime;

                    dude.SetState(dude.walkState);
                }
            }
            
        }
    }

    public void ForceGapCrossed()
    {
        hasCrossedGap = true;
    }
}

public class CritterElectrocutedState : CritterAIState
{
    /// <summary>
    /// Dark tint that the body fades toward over the electrocution time.
    /// </summary>
    Color ELECTROCUTE_COLOR = new Color(0.2f, 0.2f, 0.2f, 1f);
    TatInstance electrocuteSound;

    float enterTime = -1;
    float lastHurtSoundTime = -1;
    public override void Enter ()
    {
        // Only a grounded critter is stopped; an airborne one keeps its velocity.
        if(dude.isOnGround){
            dude.body.velocity = Vector2.zero;
        }
        dude.leftMotor = dude.rightMotor = false;
        dude.spineEvents.ignoreEvents = true;
        
        // The current track is looped and sped up 10x to shake; with no track, idle plays at speed
        // 20.
        if(dude.brent.state != null && dude.brent.state.Tracks.Count > 0 && dude.brent.state.Tracks.Items[0] != null)
        {
            Spine.TrackEntry track = dude.brent.state.Tracks.Items[0];
            track.Loop = true;
            track.TimeScale = 10;
        }
        else
        {
            dude.brent.PlayAnimation("idle", true, 20f);
        }
        //shake it off

        if(dude.blink != null)
        {
            dude.blink.SetEyesClosed(true);
        }

        // Kills tweens on the skeleton so a running color tween does not fight SetColor in Update.
        Go.killAllTweensWithTarget(dude.brent);

        enterTime = Time.time;
        // Backdated by 1.5 seconds so the first hurt sound plays on the first Update, because 1.5
        // exceeds the 1.2 second gap.
        lastHurtSoundTime = enterTime - 1.5f;

        electrocuteSound = dude.SFXTriggerTracked(AudioLibrary.instance.critterElectrocutionLoop);
    }

    public override void Exit()
    {
        base.Exit();

        if(dude.blink != null)
        {
            dude.blink.SetEyesClosed(false);
        }

        dude.brent.state.ClearTrack(0);
        dude.FlipDirection();

        dude.spineEvents.ignoreEvents = false;

        dude.brent.TweenColor(Color.white, 1f);

        if(electrocuteSound != null)
        {
            electrocuteSound.Stop();
            electrocuteSound = null;
        }
    }

    public override void Update ()
    {
        float stateTime = Time.time - enterTime;

        // t rises from 0 to 1 over electrocutionTime; with 2 seconds, at 1 second both the sound
        // parameter and the tint are halfway.
        float t = stateTime / dude.config.electrocutionTime;

        if(electrocuteSound != null)
            electrocuteSound.InputParameter01 = Mathf.Clamp01(t);

        // After the critter dies the sound is cleared, so the null checks stop it from being
        // updated or stopped again.
        if(stateTime >= dude.config.electrocutionTime)
        {
            // Once time is up, Die is called and the loop sound is stopped with a 1.5 second fade.
            dude.Die(WalkyDude.DeathType.Electrified);
            if(electrocuteSound != null)
            {
                electrocuteSound.Stop(1.5f);
                electrocuteSound = null;
            }
        }

        float colorT = stateTime / dude.config.electrocutionTime;

        // Color.Lerp clamps colorT, so the tint holds at ELECTROCUTE_COLOR after the time is up.
        dude.brent.SetColor(Color.Lerp(Color.white, ELECTROCUTE_COLOR, colorT));

        // While alive, the hurt sound repeats at most every 1.2 seconds.
        if(!dude.isDead && Time.time - lastHurtSoundTime > 1.2f) {
            dude.brent.SFXTrigger(dude.soundConfig.die);
            lastHurtSoundTime = Time.time;
        }
    }

    public void OnInstaKill()
    {
        if(electrocuteSound != null)
        {
            electrocuteSound.Stop(1.5f);
            electrocuteSound = null;
        }
    }
}

public class CritterCablecarState : CritterAIState
{
    Transform oldParent;
    public CablecarStationArea targetStation;


    /// <summary>
    /// Creates the state, binds it through InitState, then enters it; the caller gets the instance
    /// back.
    /// </summary>
    public static CritterCablecarState EnterCablecar(CablecarStationArea targetStation, WalkyDude dude)
    {
        CritterCablecarState state = new CritterCablecarState();
        state.targetStation = targetStation;

        dude.InitState(state);
        dude.SetState(state);

        return state;
    }

    public override void Enter ()
    {
        if(dude.brent.HasAnimation("idle_sitting"))
            Extensions.PlayAnimation(dude.brent, "idle_sitting", false, 1f);
        else
            Extensions.PlayAnimation(dude.brent, "idle", false, 1f);

        dude.leftMotor = false;
        dude.rightMotor = false;
        dude.body.velocity = Vector2.zero;
        // The critter and world object components are turned off and it is parented to the basket,
        // so it rides the cablecar until Exit restores the old parent.
        dude.enabled = false;
        dude.worldObject.enabled = false;

        oldParent = dude.xform.parent;
        dude.xform.parent = targetStation.cablecar.basket.transform;


        dude.xform.TweenLocalPosition(targetStation.cablecar.basketCritterAnchor.localPosition, 0.5f, GoEaseType.SineInOut);

        dude.body.simulated = false;
    }

    public override void Update() 
    {
    
    }

    public void UpdateCarPosition(float pos)
    {

    }

    /// <summary>
    /// Uses the target station's background layer and z for the critter's placement after the ride.
    /// </summary>
    public override void Exit ()
    {
        if(dude.brent.HasAnimation("standup"))
            Extensions.PlayAnimation(dude.brent, "standup", false, 1f);
       
        dude.SetBackgroundLayer(targetStation.backgroundLayer, true);

        dude.body.simulated = true;

        dude.brent.renderWhenDisabled = false;
        
        dude.xform.parent = oldParent;
        dude.xform.SetWorldZ(targetStation.backgroundLayer.z);
        dude.enabled = true;
        dude.worldObject.enabled = true;
    }
}

public class CritterAttackState : CritterAIState
{
    public List<WalkyDude> targets;

    bool hasAttacked;

    /// <summary>
    /// Adds the target without duplicates and enters the state only if not already in it. Targets
    /// added mid-attack are killed at the hit, if it has not happened yet.
    /// </summary>
    public void Attack(WalkyDude target)
    {
        if(targets == null)
            targets = new List<WalkyDude>(4);

        if(!targets.Contains(target))
            targets.Add(target);

        if(dude.currentState != this)
            dude.SetState(this);
    }

    Spine.TrackEntry track;

    /// <summary>
    /// The critter moves to local z -0.2 during the attack and returns to prevZ on Exit.
    /// </summary>
    float zOffset = -0.2f;
    float attackLaunchVelo = 0.8f;

    float prevZ;

    public override void Enter()
    {
        track = dude.brent.PlayAnimation("dropkick", false, 1.3f);
        dude.leftMotor = false;
        dude.rightMotor = false;

        dude.body.velocity = Vector2.zero;

        Vector2 originalVelo = dude.body.velocity;

        // Requires at least one target, which Attack ensures. The 0.8 impulse goes toward the
        // first target.
        float directionToTarget = targets[0].xform.position.x - dude.xform.position.x;

        dude.body.AddForce(new Vector2(Mathf.Sign(directionToTarget) * attackLaunchVelo, 0), ForceMode2D.Impulse);

        hasAttacked = false;

        prevZ = dude.xform.localPosition.z;
        dude.xform.SetLocalZ(zOffset);
    }

    public override void Exit() {
        dude.xform.SetLocalZ(prevZ);
    }

    public override void FixedUpdate()
    {
        // The hit happens once, after 0.25 seconds of dropkick animation.
        if(track.Time > 0.25f && !hasAttacked)
        {
            hasAttacked = true;
            KillTargets();
        }
    }

    public override void Update()
    {
        // Walks again only after the animation ends and the hit has happened.
        if(track.Time >= track.Animation.Duration && hasAttacked)
        {
            dude.Walk();
        }
    }

    void KillTargets()
    {
        dude.SFXTrigger(dude.soundConfig.killEnemy);

        // Every queued target dies, then the list is emptied for the next attack.
        for(int i = 0; i < targets.Count; ++i)
        {
            targets[i].Die(WalkyDude.DeathType.Enemy, 1f);
        }

        targets.Clear();
    }
}

public class CritterEdgeBalanceState : CritterAIState
{
    public override void Enter()
    {
        string balanceAnim = "balance";

        Extensions.PlayAnimation(dude.brent, balanceAnim, false, 1f);

        dude.leftMotor = false;
        dude.rightMotor = false;
        dude.body.velocity = Vector2.zero;
        

        // The teeter sound plays only when the critter is on screen.
        if(dude.IsOnscreen)
        {
            dude.SFXTrigger(dude.soundConfig.teeter);
        }
    }

    public override void Update()
    {
        // Velocity is zeroed in both Update and FixedUpdate while grounded, so the critter stays
        // at the edge.
        if(dude.isOnGround)
            dude.body.velocity = Vector2.zero;

        Spine.TrackEntry track = dude.brent.state.GetCurrent(0);

        if(track == null || track.Time >= track.EndTime)
        {
            OnDoneAnim();
        }
    }

    public override void FixedUpdate ()
    {
        base.FixedUpdate ();

        if(dude.isOnGround)
            dude.body.velocity = Vector2.zero;
    }

    /// <summary>
    /// When dropoffSensor is set, the options are tried in order: Escher bridge crossing, gap hop,
    /// cannonball, then turning around. A true CrossEscherBridge has already changed state. A
    /// cannonball also uses gapHopState.
    /// </summary>
    void OnDoneAnim()
    {
        // CHECK ESCHER
        if(dude.dropoffSensor)
        {
            if(dude.canEscherJump && dude.CrossEscherBridge())
            {
                return;
            }
            else if(dude.canHopGaps && dude.CanHopGap())
            {
                dude.SetState(dude.gapHopState);
                return;
            }
            else if(dude.CanDoCannonBall())
            {
                dude.SetState(dude.gapHopState);
                return;
            }
            else
            {
                dude.FlipDirection();
            }
        }

        // Without a dropoff, or after turning around, the critter walks on.
        dude.SetState(dude.walkState);
    }
}
