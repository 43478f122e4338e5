/*
 * Runs a landing beacon that, when powered or switched on, takes the spaceship's beacon slot and
 * plays an activation animation followed by a set number of signal animations. After a delay it
 * starts the ship's landing. Start fixes the landing position and registers CheckStatus with both
 * power and switch changes, and CheckStatus starts the coroutine. The coroutine subscribes Spine
 * event and completion handlers that play sounds and count the signals down. It then waits for the
 * completion handler to clear signalsBroadcasting before it unsubscribes and restores the mesh and
 * the animation switchable.
 */
using UnityEngine;
using System.Collections;

public class LandingBeacon : MonoBehaviour {
    public Spine.Unity.SkeletonAnimation spineAnim;
    public SplittableMesh splittableMesh;
    [System.NonSerialized]
    public Vector3 landingPosition;
    public Transform customLandingPad;

    public SuperSimpleTweenSettings approachTweenSettings;
    public SuperSimpleTweenSettings landingTweenSettings;
    [Tooltip("How high off the ground the ship will be on approach.")]
    public Vector3 hoverOffset = new Vector3(0, -1, 0);
    /// <summary>
    /// Whether the mesh was already dynamic at Awake; if so, the sequence leaves its dynamic state
    /// alone.
    /// </summary>
    private bool alwaysDynamic;

    [Tooltip("While animating, this Switchable will be turned on, and turned OFF once finished.")]
    public Switchable animationSwitchable;
    public SwitchArea.ActionType animStartAction;
    public SwitchArea.ActionType animFinishAction;

    public float shipArrivalDelay = 3f;
    public float signalStopDelay = 1f;
    public int signalsToTransmit = 3;
    /// <summary>
    /// Signals left to play in the current sequence, reset from signalsToTransmit at Start and at
    /// each activation.
    /// </summary>
    private int numSignals = 3;
    [System.NonSerialized]
    public bool activated = false;

    private bool signalsBroadcasting;

    const string DEPLOY_EVENT = "extend";
    const string TURN_EVENT = "turndish";
    const string SIGNAL_EVENT = "signal";

    void Awake() {
        alwaysDynamic = splittableMesh.isDynamic;
    }

    void Start() {
        numSignals = signalsToTransmit;
        spineAnim.PlayAnimation("disabled", false);
        // Advancing and late-updating the skeleton at once applies the disabled pose this frame
        // instead of on the next update.
        spineAnim.Update();
        spineAnim.LateUpdate();
        if (customLandingPad != null) {
            landingPosition = customLandingPad.position;
        }
        else {
            landingPosition = GameController.instance.exitArea.transform.position;
        }
        // CheckStatus is registered for both on and off changes, but it only acts when power or
        // switch is on.
        Switchable.Initialize(this, CheckStatus, CheckStatus);
        Powered.Initialize(this, CheckStatus, CheckStatus);
    }

    void OnEnable() {
        ObjectRegistry.landingBeacons.Add(this);
    }

    void OnDisable() {
        ObjectRegistry.landingBeacons.Remove(this);
    }

    private void CheckStatus() {
        if (Powered.HasPower(this) || Switchable.IsSwitchedOn(this)) {
            // A beacon that already holds the ship's slot does nothing here, so repeated power or
            // switch events cannot restart its sequence.
            if (GameController.instance.spaceship.landingBeacon != this) {
                if (GameController.instance.spaceship.landingBeacon != null) {
                    GameController.instance.spaceship.landingBeacon.Disable();
                }
                GameController.instance.spaceship.landingBeacon = this;
                ActivateSequence();
            }
        }
    }

    private void ActivateSequence() {
        StartCoroutine(_ActivationSequence());
    }

    private IEnumerator _ActivationSequence() {
        activated = true;
        numSignals = signalsToTransmit;
        if (animationSwitchable != null) {
            SwitchArea.TriggerAction(animationSwitchable, animStartAction);
        }
        // Subscribed before the activate animation plays so that its sound events are heard.
        spineAnim.state.Event += SpineAnim_state_Event;
        if (!alwaysDynamic) {
            splittableMesh.MarkDynamic(true, true);
        }
        signalsBroadcasting = true;
        spineAnim.PlayAnimation("activate", false);
        spineAnim.state.Complete += OnActivateAnimComplete;
        AudioLibrary.sfxPoint(AudioLibrary.instance.landingBeaconActivate, transform);
        yield return new WaitForSeconds(shipArrivalDelay);
        GameController.instance.spaceship.LandingSequence();
        // Held here until OnActivateAnimComplete has counted through every signal.
        while (signalsBroadcasting) {
            yield return null;
        }
        spineAnim.state.Event -= SpineAnim_state_Event;
        yield return new WaitForEndOfFrame();
        if (!alwaysDynamic) {
            splittableMesh.MarkDynamic(false, false);
        }

        if (animationSwitchable != null) {
            SwitchArea.TriggerAction(animationSwitchable, animFinishAction);
        }
    }

    private void SpineAnim_state_Event(Spine.AnimationState state, int trackIndex, Spine.Event e) {
        string eventName = e.Data.Name;
        if (eventName == DEPLOY_EVENT) {
            this.SFXTrigger(AudioLibrary.instance.satelliteUp);
        }
        else if (eventName == TURN_EVENT) {
            this.SFXTrigger(AudioLibrary.instance.satelliteTopTurn);
        }
        else if (eventName == SIGNAL_EVENT) {
            this.SFXTrigger(AudioLibrary.instance.satelliteSignal);
        }
    }

    void OnActivateAnimComplete(Spine.AnimationState state, int trackIndex, int loopCount) {
        // Called on each completed animation: first the activate animation, then each signal. With
        // signalsToTransmit 3 the count goes 2, 1, 0 with a signal played after each step, and the
        // fourth completion takes it to -1 and ends broadcasting, so three signals play.
        numSignals--;
        if (numSignals < 0) {
            numSignals = 0;
            spineAnim.state.Complete -= OnActivateAnimComplete;
            signalsBroadcasting = false;
        }
        else {
            spineAnim.PlayAnimation(SIGNAL_EVENT, false);
        }
    }

    public void Disable() {

    }

    [ContextMenu("Test Sequence")]
    void _TestSequence() {
        ActivateSequence();
    }
}
