/*
 * Drives a SplittableMesh target along a looping chain of waypoint transforms by tweening this
 * object and copying its pose onto the target each step. Start captures the target's offset from
 * this object. InitWaypoints then builds one reusable tween config and starts the
 * WaypointsSequence coroutine, which tweens toward each waypoint in turn, waits, and returns to
 * the starting pose. RunUpdate places the target at this object's position plus the stored offset
 * and records deltaPosition and deltaRotation for things riding the platform. Switch and power
 * callbacks pause or resume the running tween, and a looping sound follows the movement legs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Serialization;

public class MovingPlatform : MonoBehaviour
{
    public bool applyPosition = true;
    public bool runInFixedUpdate = true;

    public SplittableMesh target = null;
    public bool tweenRotation = false;
    public bool applyRotation = false;
    public bool runInUpdate = false;

    [System.NonSerialized]
    public Transform xform;
    public MovingPlatformAudioLibrary audioConfig;
    SoundSpeedModifier audioSpeedModifier;

    /// <summary>
    /// Change of the target's unsplitPosition between the last two RunUpdate calls, in world units.
    /// </summary>
    public Vector3 deltaPosition = Vector3.zero;
    /// <summary>
    /// Signed change of this object's z rotation between the last two UpdateRotation calls, in
    /// radians.
    /// </summary>
    public float deltaRotation = 0;
    private Vector3 lastPos = Vector3.zero;
    private float lastRotation = 0;
    /// <summary>
    /// Target position relative to this object, added to this object's world position in
    /// UpdatePosition; it is recomputed from origOffset each step when the target has a parent.
    /// </summary>
    private Vector3 offsetPos = Vector3.zero;

    /// <summary>
    /// Target rotation relative to this object, captured in Start and reapplied on top of this
    /// object's rotation.
    /// </summary>
    private Quaternion origRotation;

    public bool waitForLevelStart = false;
    public float delayBetweenWaypoints = 0;
    public float startDelay = 0;
    public bool autostartAudio = true;

    private Vector3 origPos;
    private Vector3 origLocalPos;
    private Vector3 origOffset;
    /// <summary>
    /// Extra offset added on top of offsetPos each step; TweenLocalOffset animates it through the
    /// LocalOffset property.
    /// </summary>
    public Vector3 localOffset = Vector3.zero;

    //set this for a waypoint to have the smash ground screenshake effect happen after it finishes
    [Tooltip("If set, the smash ground effect will trigger when that waypoint finishes playing. screenshake etc.")]
    public List<int> impactGroundIndex = new List<int>();

    public bool isActive = true;

    public FastList<WalkyDude> dudes = new FastList<WalkyDude>(2);

    /// <summary>
    /// Extra seconds added to delayBetweenWaypoints, looked up by currentWaypoint after it has
    /// advanced past the reached waypoint.
    /// </summary>
    public List<float> customDelayWaypoints = new List<float>();
    public List<Transform> waypoints = new List<Transform>();
    /// <summary>
    /// Per-leg durations, also looked up by the already advanced currentWaypoint, so entry 1 times
    /// the leg to waypoints[0] and entry 0 times the return to the start pose; legs past the end of
    /// the list use tweenSettings.duration.
    /// </summary>
    public List<float> tweenSettingsByWaypoint = new List<float>();

    /// <summary>
    /// Checked before the leg starts, so index k silences the leg toward waypoints[k], and index
    /// waypoints.Count silences the return leg.
    /// </summary>
    public List<int> muteWaypoints = new List<int>();

    public Vector3 LocalOffset
    {
        get
        {
            return localOffset;
        }
        set 
        {
            localOffset = value;
        }
    }

    private TatInstance loopSound = null;
    public SuperSimpleTweenSettings tweenSettings;

    /// <summary>
    /// Index of the next leg's destination, running 0..waypoints.Count, where waypoints.Count means
    /// the return to startPos.
    /// </summary>
    private int currentWaypoint = 0;

    public int CurrentWaypoint
    {
        get { return currentWaypoint; }
    }

    GoTweenConfig tweenConfig;
    PositionTweenProperty tweenPositionProperty;
    RotationQuaternionTweenProperty tweenRotationProperty;

    Vector3 startPos;
    Quaternion startRotation;

    AbstractGoTween currentTween;

    void Awake()
    {
        // Without a target the component disables itself, so Update and FixedUpdate do not run.
        if (target == null)
        {
            Debug.LogError("MovingPlatform has null target. '" + name + "'", this);
            this.enabled = false;
            return;
        }

        xform = transform;

        // A tweened rotation only shows if it is copied onto the target, so it forces
        // applyRotation.
        if (tweenRotation == true)
        {
            applyRotation = true;
        }


        if (audioConfig != null && audioConfig.loopSFX != null)
        {
            // Each platform gets its own copy of the speed modifier, which StartSFX initializes
            // and StopSFX resets.
            audioSpeedModifier = audioConfig.speedModifier.Clone();

        }

        // Switch and power changes both rerun CheckActiveStatus; the direct call sets isActive
        // from the current state before any tween exists.
        Switchable.Initialize(this, CheckActiveStatus, CheckActiveStatus);
        Powered.Initialize(this, CheckActiveStatus, CheckActiveStatus);
        CheckActiveStatus();

        if (target != null && !target.isDynamic)
        {
            Debug.LogWarning("MovingPlatform's target is not dynamic. ", this);
        }

        target.movingPlatform = this;
    }

    void Start()
    {
        origPos = target.transform.position;
        origLocalPos = target.transform.localPosition;

        if (target != null)
        {
            // The target's position in this object's local space, kept both as the working offset
            // and as origOffset for RunUpdate to transform later.
            offsetPos = xform.InverseTransformPoint(target.transform.position);
            origOffset = offsetPos;
            origRotation = Quaternion.Inverse(xform.rotation) * target.transform.rotation;

            target.canPhysicsSnap = false; //since the platform is moving

        }

        InitWaypoints();

        // Seeding lastPos keeps the first deltaPosition from spanning the whole distance from the
        // origin.
        lastPos = target.unsplitPosition;

        if (autostartAudio)
        {
            StartSFX();
        }

        // Stored in radians to match what UpdateRotation compares against. Euler z lies in 0..360,
        // so UpdateRotation takes the shortest signed angle between steps.
        lastRotation = xform.eulerAngles.z * Mathf.Deg2Rad;
    }

    public void StartSFX()
    {
        // The loopSound check makes repeated calls, one per leg from WaypointsSequence, start the
        // start sound and the loop only once.
        if (audioConfig == null || loopSound != null)
        {
            return;
        }

        if (audioConfig.startSFX != null)
        {
            this.SFXTrigger(audioConfig.startSFX);
        }


        if (audioConfig.loopSFX != null)
        {
            loopSound = this.SFXTriggerTracked(audioConfig.loopSFX);

            if (audioConfig.useModifier == true)
            {
                audioSpeedModifier.Init(xform.position);
            }
        }
    }

    public void StopSFX()
    {
        if (audioConfig == null)
        {
            return;
        }

        // The stop sound only plays when a loop was actually running.
        if (audioConfig.stopSFX != null && loopSound != null)
        {
            this.SFXTrigger(audioConfig.stopSFX);
        }

        if (loopSound != null)
        {


            if (audioConfig.useModifier == true)
            {
                audioSpeedModifier.Reset();
            }

            loopSound.Stop(Globals.instance.rtpcFadeoutDefault);
            loopSound = null;

        }
    }

    public void AddDude(WalkyDude dude)
    {
        dudes.Add(dude);
    }

    public void RemoveDude(WalkyDude dude)
    {
        dudes.Remove(dude);
    }

    void Update()
    {
        if (loopSound != null && this.audioConfig.useModifier == true)
        {
            audioSpeedModifier.Update(this.xform.position, this.loopSound);
        }

        if (runInUpdate == true)
        {
            RunUpdate();
        }
    }

    void CheckActiveStatus()
    {
        // Only a change of state touches the tween, so repeated callbacks with the same result do
        // nothing.
        bool oldActiveState = isActive;
        if (Powered.HasPower(this) && Switchable.IsSwitchedOn(this))
        {
            isActive = true;
        }
        else
        {
            isActive = false;
        }

        if (oldActiveState != isActive)
        {
            if (isActive == true)
            {
                PauseTween(false);
            }
            else
            {
                PauseTween(true);
            }
        }

    }

    void UpdatePosition()
    {
        Vector3 pos = xform.position;

        if (this.applyPosition == true)
        {
            // Example: this object at (10,0,0), offsetPos (0,2,0) and localOffset (1,0,0) put the
            // target at (11,2,0).
            pos += offsetPos + localOffset;
            target.xform.position = pos;
            target.unsplitPosition = pos;
        }

        // Read back from the target so deltaPosition is still measured when applyPosition is off.
        Vector3 targetPos = target.unsplitPosition;

        deltaPosition = targetPos - lastPos; //used in movement to take account things on a moving platform
        lastPos = targetPos;

    }

    void UpdateRotation()
    {
        Quaternion rot = xform.rotation;

        float euler = rot.eulerAngles.z;
        float radians = euler * Mathf.Deg2Rad;

        if (this.applyRotation == true)
        {
            target.xform.rotation = (rot * origRotation);
        }

        // DeltaAngle takes the shortest signed difference: lastRotation at 350° and euler at 10°
        // give +20°, about 0.349 radians, instead of -340°.
        deltaRotation = Mathf.DeltaAngle(lastRotation * Mathf.Rad2Deg, euler) * Mathf.Deg2Rad;
        lastRotation = radians;

    }

    void FixedUpdate()
    {
        if (runInFixedUpdate == true)
        {
            RunUpdate();
        }
    }

    private void RunUpdate()
    {
        //if parented, check transformVector
        if (target != null && target.xform.parent != null)
        {
            // TransformVector applies this object's current rotation and scale to the original
            // local offset, so the target swings with the platform.
            offsetPos = xform.TransformVector(origOffset);
        }

        UpdatePosition();

        if (this.applyRotation == true)
        {
            UpdateRotation();
        }
    }

    private void InitWaypoints()
    {
        // One config and two properties are built here and reused for every leg;
        // TweenToNextWaypoint only resets their end values.
        tweenConfig = tweenSettings.Config;
        tweenPositionProperty = new PositionTweenProperty(Vector3.zero);
        tweenRotationProperty = new RotationQuaternionTweenProperty(Quaternion.identity);
        tweenConfig.addTweenProperty(tweenPositionProperty);

        if (this.tweenRotation == true)
        {
            tweenConfig.addTweenProperty(tweenRotationProperty);
        }
        tweenConfig.setUpdateType(GoUpdateType.FixedUpdate);

        // The starting pose is the destination of every return leg.
        startPos = this.transform.position;
        startRotation = this.transform.rotation;

        if (Application.isPlaying && waypoints.Count > 0)
        {
            StartCoroutine(WaypointsSequence());
        }

    }

    IEnumerator WaypointsSequence()
    {
        if (this.waitForLevelStart)
        {
            while (GameController.instance.HasLevelStarted == false)
            {
                yield return null;
            }
        }

        if (startDelay > 0)
        {


            yield return new WaitForSeconds(startDelay);


        }

        while (true)
        {
            // Checked between legs; during a leg, CheckActiveStatus pauses the tween instead.
            while (isActive == false)
            {
                yield return null;
            }

            //if this waypoint's target is set to mute travelling to it, dont start the audio loop
            bool isMuted = muteWaypoints.Contains(currentWaypoint);

            if (isMuted == false)
            {
                this.StartSFX();
            }
            else
            {
                this.StopSFX();
            }
            TweenToNextWaypoint();

            // A paused tween keeps the coroutine waiting, so a deactivated platform holds mid-leg
            // until it is resumed.
            while (currentTween.state == GoTweenState.Running || currentTween.state == GoTweenState.Paused)
            {
                yield return null;
            }

            // currentWaypoint has already advanced here, so index k+1 fires on reaching
            // waypoints[k] and index 0 fires on returning to the start.
            if (impactGroundIndex.Contains(currentWaypoint))
            {
                ImpactGroundEffect();
            }

            float delay = delayBetweenWaypoints;

            if (currentWaypoint < customDelayWaypoints.Count)
            {
                delay += customDelayWaypoints[currentWaypoint];
            }

            if (delay > 0)
            {
                // The loop sound is stopped for the pause; the next leg's StartSFX restarts it
                // unless that leg is muted.
                this.StopSFX();
                yield return new WaitForSeconds(delay);
            }
        }
    }

    private void TweenToNextWaypoint()
    {
        //set tween config to values of the transform we are going to
        Vector3 targetPos;
        Quaternion targetRotation;

        // Example with two waypoints: indices 0 and 1 tween to waypoints[0] and waypoints[1] and
        // advance to 1 and 2; index 2 tweens back to startPos and wraps to 0, giving three legs
        // per cycle.
        if (currentWaypoint >= waypoints.Count)
        {
            targetPos = startPos;
            targetRotation = startRotation;
            currentWaypoint = 0;
        }
        else
        {
            targetPos = waypoints[currentWaypoint].position;
            targetRotation = waypoints[currentWaypoint].rotation;
            currentWaypoint++;
        }

        tweenPositionProperty.resetWithNewEndValue(targetPos);
        // The rotation property always gets a new end value but only animates when it was added to
        // the config.
        tweenRotationProperty.resetWithNewEndValue(targetRotation);

        if (currentWaypoint < tweenSettingsByWaypoint.Count)
        {
            currentTween = Go.to(xform, tweenSettingsByWaypoint[currentWaypoint], tweenConfig);
        }
        else
        {
            currentTween = Go.to(xform, this.tweenSettings.duration, tweenConfig);
        }
    }

    public void TweenLocalOffset(Vector3 newPos, float duration, GoEaseType easeType)
    {
        // The tween finds the property by the name LocalOffset, so renaming that property breaks
        // this call.
        Go.to(this, duration, new GoTweenConfig().vector3Prop("LocalOffset", newPos).setEaseType(easeType));
    }

    [ContextMenu("Print Current Waypoint")]
    void PrintCurrentWaypoint()
    {
        Debug.Log("curr waypoint " + currentWaypoint);
    }

    private void PauseTween(bool val)
    {
        if (currentTween != null)
        {
            if (val == true)
            {
                currentTween.pause();
            }
            else
            {
                currentTween.play();
            }
        }
    }

    private void ImpactGroundEffect()
    {
        // Shake strength falls off linearly with planar distance to the camera: 5 units or less
        // gives 1, 25 gives 0.5, and 45 or more gives 0.
        float dist = Vector2.Distance((Vector2)GameController.instance.cameraController.xform.position, (Vector2)this.xform.position);
        float distPerc = 1 - Mathf.Clamp01((dist - 5) / 40);


        GameController.instance.cameraController.shaker.Shake(distPerc, .5f);

        if (audioConfig != null && audioConfig.impactSFX != null)
        {
            this.SFXTrigger(audioConfig.impactSFX);
        }
    }

}
