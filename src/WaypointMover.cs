/*
 * Moves an object along a list of MovingPlatformWaypoint targets with tweens instead of user
 * input. Start builds one reusable tween config and launches the WaypointsSequence coroutine. That
 * coroutine tweens to the selected waypoint, fires its leave and reach switch actions, impacts and
 * delays, then advances the index. Update eases playbackSpeed toward targetPlaybackSpeed, which
 * SetActive sets to 1, 0 or -1 from the power and switch state. The magnitude scales the running
 * tween and the sign picks which way the index moves. A sign change destroys the running tween and
 * clears currentWaypoint, which the coroutine treats as an aborted leg.
 */
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;

// basically just uses waypoints (without world position markers) to move instead of user input
public class WaypointMover : MonoBehaviour {
    private Transform xform;
    /// <summary>
    /// With pingPong this index is never wrapped and keeps counting up or down; SelectNextWaypoint
    /// folds it back into range.
    /// </summary>
    private int currentWaypointIndex;
    /// <summary>
    /// Null after a direction change mid-leg, in which case the coroutine takes the abort path
    /// instead of firing reach events.
    /// </summary>
    private MovingPlatformWaypoint currentWaypoint;
    private MovingPlatformAudio audio;

    public enum Mode
    {
        Forwards,
        Backwards,
        Stationary
    }


    [Tooltip("if true, waypoint sequence won't start until intro/tutorial is done.")]
    public bool waitForLevelStart;
    [Tooltip("if > 0, waypoint sequence won't start until this many seconds have elapsed.")]
    public float levelStartDelay;

    [Tooltip("The tweens/movement will run in this update phase.")]
    public GoUpdateType tweenUpdateType = GoUpdateType.FixedUpdate;
    public SuperSimpleTweenSettings defaultTweenSettings = new SuperSimpleTweenSettings (1, GoEaseType.Linear); // used for transition between waypoints
    [Tooltip("On startup, a new waypoint will be generated where the platform is.")]
    public bool generateStartWaypoint = true;
    public bool loop = true;
    public bool pingPong;
    public bool calculateSpeedByDistance = true;
    public float distancePerSecond = 10;
    public List<MovingPlatformWaypoint> waypoints = new List<MovingPlatformWaypoint>();

    [Header("Misc")]
    public GameObject waypointPrefab;
    public bool debugLog;
    public bool alwaysShowPath = true;
    /// <summary>
    /// Starts true, so at startup CheckActiveStatus only calls SetActive when power or the switch
    /// is off.
    /// </summary>
    bool isActive = true;
    public Mode activeMode;
    public Mode inactiveMode = Mode.Stationary;
    public float playbackSpeed = 1;
    /// <summary>
    /// Set to 1, 0 or -1 by SetActive; playbackSpeed eases toward it in Update.
    /// </summary>
    public float targetPlaybackSpeed = 1;
    public SmoothDampSettings speedSmoothing = new SmoothDampSettings(.5f);
    bool stalled;
    public bool IsStalled { get { return stalled; } }

    GoTweenConfig tweenConfig;
    PositionTweenProperty tweenPositionProperty;
    RotationQuaternionTweenProperty tweenRotationProperty;
    AbstractGoTween currentTween;
    float lastPlaybackSpeed = 1f;

    private void Awake()
    {
        xform = transform;
        
        audio = GetComponent<MovingPlatformAudio>();

        foreach (MovingPlatformWaypoint w in waypoints)
        {
            if (w.transform.parent == xform)
            {
                // Moves child waypoints up to the mover's parent so they stay in place instead of
                // being carried along by the object they guide.
                w.transform.parent = xform.parent;
            }
        }
    }

    void Start () {
        Switchable.Initialize(this, CheckActiveStatus, CheckActiveStatus);
        Powered.Initialize(this, CheckActiveStatus, CheckActiveStatus);
        // Runs before the start waypoint is made, so that playbackSpeed already holds the value
        // GenerateStartWaypoint reads.
        CheckActiveStatus();
        // Snaps to the target speed instead of easing, and lastPlaybackSpeed matches it so Update
        // sees no direction change on its first frame.
        playbackSpeed = targetPlaybackSpeed;
        lastPlaybackSpeed = playbackSpeed;
        if (generateStartWaypoint) {
            GenerateStartWaypoint();
            generateStartWaypoint = false;
        }
		InitWaypoints();

		// need manual function call to control start time
		StartCoroutine(WaypointsSequence());
	}

    void CheckActiveStatus() 
    {
        bool prev = isActive;
        isActive = Powered.HasPower(this) && Switchable.IsSwitchedOn(this);
        if (prev != isActive) {
            SetActive(isActive);
        }
    }

    public void SetActive(bool val) {
        Mode m = val ? activeMode : inactiveMode;
        if (m == Mode.Forwards) {
            if (debugLog) {
                Debug.Log("Mode: Forwards");
            }
            targetPlaybackSpeed = 1;
        }
        else if (m == Mode.Stationary) {
            if (debugLog) {
                Debug.Log("Mode: Stationary");
            }
            targetPlaybackSpeed = 0;
        }
        else if (m == Mode.Backwards) {
            if (debugLog) {
                Debug.Log("Mode: Backwards");
            }
            targetPlaybackSpeed = -1;
        }
    }

	void InitWaypoints() {
		tweenConfig = new GoTweenConfig();
		// setup "properties" for the loop/muzzy props, these would have to be reset in the loop if they are used
		tweenPositionProperty = new PositionTweenProperty(Vector3.zero, false, useLocalIfAvailable: false);
		tweenRotationProperty = new RotationQuaternionTweenProperty(Quaternion.identity, false, useLocalIfAvailable: false);
		tweenConfig.addTweenProperty(tweenPositionProperty);
		tweenConfig.addTweenProperty(tweenRotationProperty);
		tweenConfig.setUpdateType(tweenUpdateType);
    }

    public MovingPlatformWaypoint GenerateWaypoint(Vector3 pos, Quaternion rot) {
        // The new object has no parent and is named after this mover.
        GameObject obj = new GameObject("Waypoint_"+ name);
        obj.transform.position = pos;
        obj.transform.rotation = rot;

        MovingPlatformWaypoint waypoint = obj.AddComponent<MovingPlatformWaypoint>();
        return waypoint;
    }

    void GenerateStartWaypoint() {
        MovingPlatformWaypoint waypoint = GenerateWaypoint(xform.position, xform.rotation);
        // Index 0 becomes the current pose. When moving forward, the index steps past it so the
        // first leg heads to what was the first waypoint; otherwise the first leg targets this
        // same spot.
        waypoints.Insert(0, waypoint);
        if (playbackSpeed > 0) {
            currentWaypointIndex++;
        }
    }

    IEnumerator WaypointsSequence() {
        if (waitForLevelStart) {
            // Polled once per frame until the level reports it has started.
            while (!GameController.instance.HasLevelStarted) {
                yield return null;
            }
        }
        if (levelStartDelay > 0) {
            // have occational problems with WaitUntil freezing
            yield return new WaitForSeconds(levelStartDelay);
        }

		while (true) {
            if (currentWaypoint != null) {
                OnLeaveWaypoint(currentWaypoint);
            }

            SelectNextWaypoint();
            TweenToNextWaypoint();

            UpdateMute();

            // wait for completion
            while (currentTween.state == GoTweenState.Running || currentTween.state == GoTweenState.Paused) {
                yield return null;
            }
            currentTween = null;
            if (currentWaypoint != null) {
                OnReachWaypoint(currentWaypoint);
                // Impact and the waypoint's own delay only happen when the leg finished without a
                // direction change.
                if (currentWaypoint.hasImpact) {
                    Impact(currentWaypoint);
                }
                // wait before advancing
                if (currentWaypoint.delay > 0) {
                    yield return new WaitForSeconds(currentWaypoint.delay);
                }
            }
            else {
                OnAbortWaypoint();
            }

            // advance
            while (!CanAdvance())
            {
                yield return null;
                stalled = true;

                // Fix crash with onReach events and target moving backward/forward
                if (Mathf.Sign(playbackSpeed) != Mathf.Sign(targetPlaybackSpeed))
                {
                    playbackSpeed = 0;
                }
            }
            stalled = false;
            AdvanceWaypoint();
		}

	} // end WaypointsSequence

	void SelectNextWaypoint() {
        if (debugLog) {
            Debug.Log("Next Waypoint " + currentWaypointIndex + "   ", this); // add a space to make sure the alert shows in the console
        }
        int newIndex = currentWaypointIndex;
        if (pingPong) {
            // Mathf.PingPong folds the ever-changing index back and forth over 0..Count-1: with
            // four waypoints, indices 3, 4, 5, 6 map to 3, 2, 1, 0. RoundToInt turns its float
            // result into an index.
            newIndex = Mathf.RoundToInt(Mathf.PingPong(currentWaypointIndex, waypoints.Count - 1));
        }
        currentWaypoint = waypoints[newIndex];
	}

    void TweenToNextWaypoint() {
        tweenPositionProperty.resetWithNewEndValue(currentWaypoint.xform.position);
        tweenRotationProperty.resetWithNewEndValue(currentWaypoint.xform.rotation);

        SuperSimpleTweenSettings settings = defaultTweenSettings;
        if (currentWaypoint.overrideTween) {
            settings = currentWaypoint.tweenSettings;
        }

        // applyEasingToNextLeg
        tweenConfig.setEaseType(settings.easeType);

        // The waypoint's startDelay becomes the tween's own delay before it starts moving.
        tweenConfig.setDelay(currentWaypoint.startDelay);

        float duration = settings.duration;
        if (calculateSpeedByDistance) {
            float speed = currentWaypoint.overrideTween ? currentWaypoint.distancePerSecond : distancePerSecond;
            // Vector2 distance ignores z; for example, 20 units at 10 per second gives 2 seconds.
            // The waypoint's own speed is used only when it overrides the tween settings.
            duration = Vector2.Distance(xform.position, currentWaypoint.xform.position) / speed;
        }
        // This fixes a crash with tweens not liking 0 durations.
        if (duration <= 0 || float.IsNaN(duration)) {
            // Covers a zero distance, which gives 0, or NaN from 0/0 when the speed is also 0.
            duration = 0.001f;
        }
        // Runs on xform with the shared config, so the ease and delay set above apply to this leg.
        currentTween = Go.to(xform, duration, tweenConfig);
        // The absolute speed, as in Update, since direction comes from the index order.
        currentTween.timeScale = Mathf.Abs(playbackSpeed);
    }

    void OnReachWaypoint(MovingPlatformWaypoint waypoint) {
        if (debugLog) {
            Debug.Log("ReachWaypoint " + waypoint.name, waypoint);
        }
        if (waypoint.enterSwitchTarget != null) {
            SwitchArea.TriggerAction(waypoint.enterSwitchTarget, waypoint.enterSwitchAction);
        }
    }
    void OnLeaveWaypoint(MovingPlatformWaypoint waypoint) {
        if (debugLog) {
            Debug.Log("LeaveWaypoint " + waypoint.name, waypoint);
        }
        if (waypoint.exitSwitchTarget != null) {
            SwitchArea.TriggerAction(waypoint.exitSwitchTarget, waypoint.exitSwitchAction);
        }
    }
    void OnAbortWaypoint() {
        if (debugLog) {
            Debug.Log("AbortWaypoint");
        }
    }

    void Update()
    {
        // Eases playbackSpeed toward targetPlaybackSpeed every frame with the speedSmoothing
        // settings.
        playbackSpeed = speedSmoothing.GetValue(playbackSpeed, targetPlaybackSpeed);

        if (currentTween != null)
        {
            currentTween.timeScale = Mathf.Abs(playbackSpeed);
        }

        // Mathf.Sign treats 0 as positive, so easing from 1 down to 0 is no change; only crossing
        // below zero, or back above it, counts.
        if (Mathf.Sign(lastPlaybackSpeed) != Mathf.Sign(playbackSpeed))
        {
            if (debugLog)
            {
                Debug.Log("Changed Direction");
            }
            if (currentTween != null)
            {
                // Abandons the leg midway; clearing currentWaypoint tells the coroutine not to
                // fire reach events for it.
                currentTween.destroy();
                currentWaypoint = null;
            }
        }

        lastPlaybackSpeed = playbackSpeed;
    }

	public bool CanAdvance() {
        if (loop) {
            // always can repeat
            return true;
        }
        if (pingPong) {
            // always can repeat
            return true;
        }
        // With neither loop nor pingPong the mover stops at the ends: with three waypoints,
        // forward stops at index 2, backward stops at 0, and zero speed never advances.
        if (playbackSpeed > 0) {
            return currentWaypointIndex < waypoints.Count - 1;
        }
        else if (playbackSpeed < 0) {
            return currentWaypointIndex > 0;
        }

        return false;
	}

    void AdvanceWaypoint() {
        // A speed of exactly 0 counts as backward here.
        if (playbackSpeed > 0) { 
            currentWaypointIndex++;
        }
        else {
            currentWaypointIndex--;
        }

        if (pingPong) {
            // do nothing here
            // pingpong automatically plays back/forth based on the current waypoint index
            return;
        }
        else if (currentWaypointIndex >= waypoints.Count) {
            // Wraps around: with three waypoints, 3 becomes 0 and -1 becomes 2.
            currentWaypointIndex = 0;
        }
        else if (currentWaypointIndex < 0) {
            currentWaypointIndex = waypoints.Count - 1;
        }
    }

    void Impact(MovingPlatformWaypoint waypoint) {
        if (debugLog) {
            Debug.Log("Impact!", this);
        }
        float camDist = Vector2.Distance(GameController.instance.cameraController.xform.position, xform.position);
        float impactSafeRadius = 5;
        float impactThresholdRadius = 45;
        // Full strength within 5 units of the camera, none beyond 45, and linear in between: at 25
        // units, (25-5)/40 = 0.5, so strength is 0.5.
        float strength = 1-Mathf.Clamp01((camDist - impactSafeRadius) / (impactThresholdRadius - impactSafeRadius));
        if (strength > 0) {
            // The shake and the impact sound only happen when the camera is inside the 45-unit
            // range.
            GameController.instance.cameraController.shaker.Shake(waypoint.impactMagnitude * strength, waypoint.impactDuration);
            if (audio != null) {
                audio.Impact();
            }
        }
    }

    void UpdateMute() {
        if (currentWaypoint != null && audio != null) {
            // The mute flag of the waypoint being moved toward applies for the whole leg; nothing
            // changes when either the waypoint or the audio is missing.
            if (currentWaypoint.mute) {
                audio.IsMuted = true;
            }
            else {
                audio.IsMuted = false;
            }
        }
    }

} // end class WaypointMover
