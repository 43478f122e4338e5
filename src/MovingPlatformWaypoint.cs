using UnityEngine;

/// <summary>
/// Per-waypoint settings: custom tween, delays, impact shake, mute and switch actions.
/// MovingPlatform above reads none of these, since it takes plain Transforms and index lists.
/// </summary>
public class MovingPlatformWaypoint : MonoBehaviour {

    [System.NonSerialized]
    public Transform xform;
    public WaypointMover mover;
    public bool overrideTween;
    [Header("Only used if overriden")]
    public SuperSimpleTweenSettings tweenSettings;
    public float distancePerSecond;

    [Header("Delay while at waypoint")]
    public float delay;

    [Header("Delay when starting waypoint")]
    public float startDelay;

    /// <summary>
    /// Impact strength and duration for this waypoint are held in impactMagnitude and
    /// impactDuration below.
    /// </summary>
    public bool hasImpact = false; //in order of waypoints, can set 1 or more waypoints to impact

    //platform doesnt make audio loop while moving to this waypoint
    [Header("If true, no loop audio will play while travelling TO this waypoint.")]
    public bool mute = false;

    public Switchable enterSwitchTarget;
    public SwitchArea.ActionType enterSwitchAction;

    public Switchable exitSwitchTarget;
    public SwitchArea.ActionType exitSwitchAction;

    public float impactMagnitude = 1;
    public float impactDuration = 0.5f;

    void Awake()
    {
        this.xform = this.transform;
    }

}
