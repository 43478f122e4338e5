/*
 * A powered prison for WalkyDude critters that releases them once power is cut. Awake gathers the
 * assigned critter and any child WalkyDudes into critterList, and Start puts each of them into
 * CritterPrisonState. SetPower records when power drops. Once powerOffDelay has passed,
 * UpdatePower sets canFreeCritter, and Update starts DeactivateSequence. That sequence opens the
 * door with animation and sound, waits until no prisoner is cut and the split animator is idle,
 * then frees them. If power returns before release, the pending sequence is cancelled and the door
 * closes if it had opened.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;

public class CritterCapsule : MonoBehaviour, IPowerReceiver {
    public float powerOffDelay = 0.4f;
    float powerOffTime = -1;

    bool hasPower = true;

    public WalkyDude critter;
    public List<WalkyDude> critterList;

    public GameObject visuals;
    public Transform center;
    public SplittableMesh visualsSplittableMesh;

	bool canFreeCritter;
    bool doorOpen;

    public SkeletonAnimation spineAnim;
    public string openAnimName;
    public string closeAnimName;

    public TatSoundObject openStartSFX;
    public TatSoundObject openEndSFX;

    public TatSoundObject closeStartSFX;
    public TatSoundObject closeEndSFX;

    public TatSoundObject doorLoopSFX;

    Coroutine deactivateCoroutine;

    public bool invertPower;

    Coroutine closeSequence;

    TatInstance doorLoop;

    #region Basic Lifecycle
    void Awake() {
        // there are cases where WalkyDude references saved in the editor are bad...
        if (critter != null && !critter.gameObject.activeInHierarchy) {
            // Dropping the reference keeps an inactive critter out of the list and out of the
            // prison.
            critter = null;
        }

        if (critter != null && !critterList.Contains(critter)) {
            critterList.Add(critter);
        }

        foreach (var dude in GetComponentsInChildren<WalkyDude>()) {
            // Child critters move to the capsule's parent, leaving its hierarchy; the Contains
            // check keeps each critter listed only once.
            dude.transform.parent = transform.parent;
            if (!critterList.Contains(dude)) {
                critterList.Add(dude);
            }
        }
    }

    void Start() {
        foreach (var dude in critterList) {
            CritterPrisonState.CritterEnterPrison(dude, this);
            dude.skipBeginLevelStateChange = true;
        }
    }

    void OnEnable() {
        ObjectRegistry.capsules.Add(this);
    }

    void OnDisable() {
        ObjectRegistry.capsules.Remove(this);
    }

    void Update() {
        if (canFreeCritter) {
            bool okayToComplete = true;

            // are the door closing while they are in
            if (okayToComplete) {
                // A close that is still playing is cancelled before the opening starts.
                if (closeSequence != null) {
                    StopCoroutine(closeSequence);
                    closeSequence = null;
                }
                // make sure not to start it if we are already going
                if (okayToComplete && critterList.Count > 0 && deactivateCoroutine == null) {
                    // canFreeCritter stays true until FreeCritter clears it, so this point is
                    // reached every frame; the null handle check lets only one sequence run.
                    deactivateCoroutine = StartCoroutine(DeactivateSequence());
                }
            }
        }

        UpdatePower();
    }

    void UpdatePower() {
        // For example, power cut at t = 10 with a delay of 0.4 sets canFreeCritter on the first
        // Update after t = 10.4, and only while critters are held.
        if (!hasPower && Time.time - powerOffTime > powerOffDelay) {
            if (!canFreeCritter && critterList.Count > 0) {
                canFreeCritter = true;
            }
        }
    }

    public void SetPower(bool val) {
        if (invertPower) {
            // Inversion happens before every comparison, so hasPower stores the inverted value.
            val = !val;
        }

        if (val != hasPower) {
            Debug.Log("CritterCapsule SetPower " + val);
        }

        if (!val && hasPower) {
            // Only the change from powered to unpowered stamps the time; repeated false calls keep
            // the first stamp.
            powerOffTime = Time.time;
        } else if (val && !hasPower && critterList.Count > 0) {
            // Restored power matters only while critters are still held. Once FreeCritter empties
            // the list, later power changes no longer close the door.
            canFreeCritter = false;
            if (deactivateCoroutine != null) {
                StopCoroutine(deactivateCoroutine);
                deactivateCoroutine = null;
            }
            if (doorOpen) {
                closeSequence = StartCoroutine(CloseDoorSequence());
            }
        }

        hasPower = val;
    }

    bool AreAnyCrittersCut() {
        bool anyCut = false;

        for (int i = 0; i < critterList.Count; i++) {
            WalkyDude d = critterList[i];
            CritterPrisonState prisonDude = d.currentState as CritterPrisonState;
            if (prisonDude != null) {
                // Any held critter whose split mesh is cut makes this true, which holds back the
                // release.
                anyCut |= prisonDude.smesh.IsCut;
            }
        }
        return anyCut;
    }
    #endregion

    #region Loop sound stuff
    void OnDestroy() {
        EndLoop();
    }

    void StartLoop() {
        // The guard keeps a single loop instance; EndLoop stops and clears it, and OnDestroy calls
        // EndLoop so the sound stops with the capsule.
        if (doorLoop == null) {
            doorLoop = this.SFXTrigger(doorLoopSFX);
        }
    }

    void EndLoop() {
        if (doorLoop != null) {
            doorLoop.Stop();
            doorLoop = null;
        }
    }
    #endregion

    #region Coroutines
    IEnumerator DeactivateSequence() {
        Spine.TrackEntry track = spineAnim.PlayAnimation(openAnimName, false, 1);
        // doorOpen is set as soon as opening begins, so power returning mid-animation still
        // triggers a close.
        doorOpen = true;
        this.SFXTrigger(openStartSFX);
        StartLoop();
        yield return new Spine.Unity.WaitForSpineAnimationComplete(track);
        EndLoop();
        this.SFXTrigger(openEndSFX);
        while (AreAnyCrittersCut() || GameController.instance.splitManager.animator.IsBusy) {
            yield return null;
        }
        FreeCritter();
        // The list is now empty, so Update does not start another sequence.
        deactivateCoroutine = null;
    }

    IEnumerator CloseDoorSequence() {
        Spine.TrackEntry track = spineAnim.PlayAnimation(closeAnimName, false, 1);
        doorOpen = false;
        this.SFXTrigger(closeStartSFX);
        StartLoop();
        yield return new Spine.Unity.WaitForSpineAnimationComplete(track);
        EndLoop();
        this.SFXTrigger(closeEndSFX);
    }
    #endregion

    public void FreeCritter() {
        foreach (var dude in critterList) {
            // Each critter walks after a half-second wait.
            dude.Wait(0.5f, dude.Walk);
        }

        critterList.Clear();
        canFreeCritter = false;
    }

    #region Debug stuff
    [ContextMenu("Open")]
    void DebugOpen() {
        StartCoroutine(_DebugOpen());
    }

    IEnumerator _DebugOpen() {
        yield return new WaitForSeconds(1);

        // Cuts power one second after the menu command, the same as losing power in play.
        SetPower(false);
    }
    #endregion
}
