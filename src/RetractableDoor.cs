/*
 * Door built from SplittableMesh children, each tweened between its unsplit position and that
 * position plus retractOffset. It opens only when the power check passes and the Switchable is on;
 * the power check inverts the Powered state when openWhenPowered is false. Both components call
 * back into OnUpdateStatus on any change. Start snaps the door to its initial state with timeScale
 * 0, and later changes animate with timeScale 1. A movement sound plays during each animated move
 * and stops when the first piece's tween completes, followed by a completion sound and an optional
 * camera shake.
 */
using UnityEngine;
using System.Collections.Generic;

[SelectionBase]
public class RetractableDoor : MonoBehaviour {
    [HideInInspector]
    public Vector3 retractOffset;
    [HideInInspector]
    public Vector3 startPosition;

    public SimpleTweenSettings tweenSettings;

    List<DoorChild> children = new List<DoorChild>();
    [Tooltip("Control if the door should be open or closed when powered on.")]
    public bool openWhenPowered = true;
    bool isOpen;
    public bool debugLog;
    public bool shakeOnComplete;
	public float shakeMagnitude = 0.2f;
	public float shakeDuration = 0.2f;

    public RetractableDoorAudioLibrary audioLibrary;
    TatInstance movementSoundInst;

    void Awake() {
        startPosition = transform.position;
    }

    void Start() {
        var splittableMeshes = GetComponentsInChildren<SplittableMesh>();
        foreach (var sm in splittableMeshes) {
            // Endpoints are captured once here, so later changes to retractOffset or
            // unsplitPosition do not move them.
            var child = new DoorChild() {
                splittableMesh = sm,
                originalPosition = sm.unsplitPosition,
                retractedPosition = sm.unsplitPosition + retractOffset
            };
            children.Add(child);
            // Lets the tween below write the piece's position.
            sm.canChangePosition = true;
        }
        
        Powered.Initialize(this, _OnUpdateStatus, _OnUpdateStatus);
        Switchable.Initialize(this, _OnUpdateStatus, _OnUpdateStatus);
        // timeScale 0 snaps every piece into place with no tween and no movement sound.
        OnUpdateStatus(0);
    }

    void _OnUpdateStatus() {
        OnUpdateStatus(1);
    }

    public bool PowerCheck() {
        return openWhenPowered ? Powered.HasPower(this) : !Powered.HasPower(this);
    }

    public void OnUpdateStatus(float timeScaler) {
        if (PowerCheck() && Switchable.IsSwitchedOn(this)) {
            SetOpen(true, timeScaler);
        } else {
            SetOpen(false, timeScaler);
        }
    }

    public void SetOpen(bool val, float timeScale = 1) {
        if (debugLog) {
            Debug.Log(name + " setopen " + val + " timescale " + timeScale, this);
        }
        // The early exit applies only at timeScale 1, so the initial snap always runs even though
        // isOpen starts false.
        if (val == isOpen && timeScale == 1) {
            return; // Already in target position!
        }
        isOpen = val;

        // Any earlier movement sound stops before a new one starts, so reversing the door mid-move
        // does not layer sounds.
        if (movementSoundInst != null) {
            movementSoundInst.Stop();
            movementSoundInst = null;
        }
        if (timeScale != 0 && audioLibrary != null) {
            movementSoundInst = this.SFXTriggerTracked(audioLibrary.movementSound, audioLibrary.movementSoundInput);
        }

        // Complete list of all splittablemesh door pieces
        for (int i=0; i<children.Count; i++) {
            DoorChild t = children[i];
            Vector3 targetPosition = val ? t.retractedPosition : t.originalPosition;

            // Killing running tweens lets a reversal start from the piece's current position
            // instead of fighting the old tween.
            Go.killAllTweensWithTarget(t.splittableMesh);
            if (timeScale == 0) {
                t.splittableMesh.UnsplitPosition = targetPosition;
            } else {
                var config = new GoTweenConfig()
                    .vector3Prop("UnsplitPosition", targetPosition, isRelative: false)
                    .setDelay(tweenSettings.delay * timeScale)
                    .setEaseType(tweenSettings.easeType)
                    .setUpdateType(GoUpdateType.Update);
                // Only the first piece reports completion, so the sound and shake happen once per
                // move; this assumes every piece uses the same delay and duration.
                if (i == 0) {
                    config.onComplete(OnCompleteTween);
                }
                Go.to(t.splittableMesh, tweenSettings.duration * timeScale, config);
            }
        }
    }

    void OnCompleteTween(AbstractGoTween t) {
        if (movementSoundInst != null) {
            movementSoundInst.Stop();
            movementSoundInst = null;
        }
        if (audioLibrary != null) {
            this.SFXTrigger(isOpen ? audioLibrary.openCompleteSound : audioLibrary.closeCompleteSound);
        }

        if (shakeOnComplete) {
            GameController.instance.cameraController.shaker.Shake(shakeMagnitude, shakeDuration);
        }
    }

    /// <summary>
    /// Cached start and retracted positions for one door piece, filled in Start.
    /// </summary>
    public class DoorChild {
        public SplittableMesh splittableMesh;
        public Vector3 originalPosition;
        public Vector3 retractedPosition;
    }
}
