/*
 * Turns a drag into a shift of the two halves of a split. BeginShifting records the press point
 * and starts a tangent-pull tween and the drag sound. Each FixedUpdate turns the tracked pointer
 * into a per-step delta taken relative to the split line, damps it once the split is stretched
 * past splitManager.maxSplitDist, and passes it to PerformShift. PerformShift moves meshes, areas,
 * world objects and ropes on one side, and it adds each move to per-frame sums that LateUpdate
 * applies to particle systems. On release OnStopShifting settles the split in one of three ways:
 * it snaps back, it auto-aligns through ShiftTween, or it settles along the normal.
 */
using System;
using System.Linq;
using LibTessDotNet;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
///   Handles player input to initiate and update splits.
/// </summary>
public class ShiftInputManager : MonoBehaviour
{
    /// <summary>
    /// Screen positions are unprojected through this camera in GetWorldPoint, which is used only
    /// when neither a tutorial transform nor an AR controller supplies the input point.
    /// </summary>
    public Camera inputCamera;
    public SplitManager splitManager;
    public CameraController camController;
    public UndoButton undoButton;

    public bool enableClassifierPerfLogs = true;

    /// <summary>
    /// World input point captured in BeginShifting and held for the whole drag; its projection is
    /// A, the start of the pull-back direction used when overslid.
    /// </summary>
    private Vector3 mouseDownPos;
    /// <summary>
    /// Rate-limited follower of trackedMousePos: FixedUpdate moves it at most maxSlideDist per
    /// step, so a fast drag is spread over several fixed steps.
    /// </summary>
    private Vector3 mouseCurrentPos;
    public float minDist = 0.1f;
    private bool isValid;
    private bool isShifting;
    /// <summary>
    /// Delta given to the dragged side in the latest FixedUpdate shift step; lastShiftSide records
    /// which side that was.
    /// </summary>
    public Vector2 lastShiftAmount;
    public bool lastShiftSide;

    public float timeSlowdown = 0.05f;
    public float unfoldTapSpeed = 0.2f;
    /// <summary>
    /// Set by BeginShifting and read through GetShiftSide; true means the right side gets the
    /// positive delta and the pulled tangent.
    /// </summary>
    private bool shiftSide;

    /// <summary>
    /// Projected pointer position at the previous shift step; each FixedUpdate delta is measured
    /// from it.
    /// </summary>
    Vector3 lastShiftPoint = Vector3.zero;
    public Color invalidRedColor = new Color(231.0f / 255, 69.0f / 255, 69.0f / 255);

    public System.Action OnShiftStart;

    // Settings
    public float quickHandlePressUnsplitTime = 0.1f;
    public float quickHandlePressDistanceThreshold = 0.2f;
    public float quickHandlePressShiftThreshold = 0.2f;

    public float maxSlideDist = 1.0f;

    [Range(0, 1f)]
    [Tooltip("When colliders are pushed into a critter, the shift will be pushed back by this much to give the physics a chance to resolve.")]
    public float colliderStabCorrection = 0.9f;

    /// <summary>
    /// Length of the tangent offset pulled out during a drag, before it is multiplied by
    /// TangentValue and the jitter factor.
    /// </summary>
    public float pullTangentAmount = 0.5f;
    public SuperSimpleTweenSettings pullTangentTween;

    Vector3 trackedMousePos;

    /// <summary>
    /// Sums of the shifts PerformShift applied to each side since the last LateUpdate, which moves
    /// particles by them and then clears them.
    /// </summary>
    Vector2 perFrameRightShift = Vector2.zero;
    Vector2 perFrameLeftShift = Vector2.zero;

    public SineWaveSettings slideJitterSine1;
    public SineWaveSettings slideJitterSine2;
    /// <summary>
    /// Scales the sum of the two sine waves, both sampled at the right shift length; the result
    /// stretches or shrinks the pulled tangent.
    /// </summary>
    public float slideRandomTangentJitter = 0.1f;

    /// <summary>
    /// Animated by name through a GoKit floatProp in BeginShifting, so renaming this property
    /// breaks that tween.
    /// </summary>
    public float TangentValue { get; set; }
    /// <summary>
    /// Unsplit requests that arrived while the split animator was busy; FixedUpdate replays one per
    /// step once the animator is idle.
    /// </summary>
    int queuedUnsplits = 0;
    /// <summary>
    /// Time scale for the next queued unsplit; it is multiplied down once per replayed request and
    /// reset to 1 when the queue is empty.
    /// </summary>
    float queuedUnsplitTimeScaler = 1;
    /// <summary>
    /// Unsplit timescaler will be scaled by this for every queued split.
    /// </summary>
    [Tooltip("Unsplit timescaler will be scaled by this for every queued split.")]
    public float timeSpeedupPerQueuedSplit = 0.8f;

    /// <summary>
    /// Frame in which the last shift step ran, so FixedUpdate can skip repeated zero-delta steps
    /// within one rendered frame.
    /// </summary>
    int lastFrameCount = -1;

    /// <summary>
    /// Rumble sound started when overslide begins and stopped when it ends; it is null while the
    /// split is not overslid.
    /// </summary>
    TatInstance rumbleSound = null;
    /// <summary>
    /// Last value passed to OnOverslide, used to detect the change from zero to positive and back.
    /// </summary>
    float currentOverslide = 0;

    public SmoothDampSettings rumbleAudioSmoothing = new SmoothDampSettings(1.0f);
    float rumbleAudioParam = 0;

    // [Section] Auto aligning settings
    public bool enableAutoAlign = true;
    public bool enableAutoAlignUnsplit = true;
    /// <summary>
    /// How close the split needs to be to 'zero' before it will auto-align back to zero and unsplit.
    /// </summary>
    [Tooltip("How close the split needs to be to 'zero' before it will auto-align back to zero and unsplit.")]
    public float splitRealignThreshold = 0.35f;
    /// <summary>
    /// How close two ledges need to be so they will auto-snap together.
    /// </summary>
    [Tooltip("How close two ledges need to be so they will auto-snap together.")]
    public float autoAlignDistanceThreshold = 1.3f;
    public float overslideScaler = 1.0f;
    public float overslideFinalScaler = 1.0f;
    /// <summary>
    /// Controls the miniscule shake that happens when the handle is overslid.
    /// </summary>
    public float overshiftShakeScaler = 0.2f;
    public float overshiftHandleShakeScaler = 1.0f;
    /// <summary>
    /// When set, the settle tween on release aims both tangents at half the split's TangentWidth
    /// instead of zero.
    /// </summary>
    [System.NonSerialized]
    public bool ARReleaseHack;
    public SuperSimpleTweenSettings autoAlignTween;
    public SuperSimpleTweenSettings overshiftResetTween;

    /// <summary>
    /// Shift tween made by ShiftTween; ShiftTween cancels any previous one first, so at most one of
    /// these runs.
    /// </summary>
    GoTween currentTween;
    public Transform tutorialInputTransform;
    TatInstance shiftSound;
    public SmoothDampSettings shiftSoundSmoothing;
    /// <summary>
    /// Sum of shift deltas since the last LateUpdate; its magnitude drives the drag sound.
    /// </summary>
    Vector2 shiftSoundDelta;
    float shiftSoundMagnitude;

    Vector3 smoothedARtouchPos = Vector3.zero;
    Vector3 smoothedARtouchVelo = Vector3.zero;
    public float arSmoothTime = 0.5f;
    public float dragSpeedSoundScaler = 1.0f;

    /// <summary>
    /// True if a valid split position is currently being dragged.
    /// </summary>
    public bool IsValid
    {
        get { return this.isValid; }
    }

    /// <summary>
    /// True if the player is currently dragging the split line around.
    /// </summary>
    public bool IsShifting
    {
        get { return this.isShifting; }
    }

    private void Awake()
    {
        Input.multiTouchEnabled = true;
    }

    private void Update()
    {
        UpdateUndoButton();
    }

    /// <summary>
    /// Shows the undo button whenever at least one split exists, except in AR mode while tracking
    /// is interrupted or has no target; Show is called only when the visible state has to change.
    /// </summary>
    public void UpdateUndoButton()
    {
        bool showUndo = false;
        if (splitManager.NumSplits >= 1)
        {
            showUndo = true;
        }
        if (ARController.IsARMode)
        {
            if (GameController.instance.arController.isInterrupted || !GameController.instance.arController.hasTarget)
            {
                showUndo = false;
            }
        }

        if (showUndo)
        {
            if (!undoButton.isShowing)
            {
                undoButton.Show(true);
            }
        }
        else if (!showUndo)
        {
            if (undoButton.isShowing)
            {
                undoButton.Show(false);
            }
        }
    }

    /// <summary>
    /// Ends an active drag if the component is disabled mid-drag, so the camera controller is
    /// re-enabled and the release logic still runs.
    /// </summary>
    private void OnDisable()
    {
        if (this.isShifting)
        {
            this.OnStopShifting();
        }
    }
    private void OnDestroy()
    {
        CancelTweens(); // don't want to call goto.complete on destroyed instances
    }
    /// <summary>
    /// Hides and disables the undo button and drops any running shift tween once the level is won
    /// or lost.
    /// </summary>
    public void OnWinLoseLevel()
    {
        undoButton.Show(false);
        undoButton.Disabled = true;
        CancelTweens();
    }
    /// <summary>
    ///   Starts the input / line drag process. 
    /// </summary>
    /// <param name="rightSide"> True if the right side should do the shifting. </param>
    /// <param name="scripted"> If true, OnShiftStart is not raised. </param>
    public void BeginShifting(bool rightSide, bool scripted = false)
    {
        if (!scripted && OnShiftStart != null)
        {
            OnShiftStart();
        }
        smoothedARtouchPos = Vector3.zero;
        this.isShifting = true;
        currentOverslide = 0;

        // The press point stays fixed for the whole drag, while mouseCurrentPos follows the
        // pointer.
        this.mouseDownPos = GetWorldInputPoint();
        this.shiftSide = rightSide;

        CancelTweens(); // cancle any handle tangent tween that could be going on.

        if (GameController.instance != null)
        {
            GameController.instance.cameraController.SetEnabled(false);
        }

        // Seeding lastShiftPoint from the projected press point makes the first FixedUpdate delta
        // equal to the pointer's movement since the press, not its distance from the origin.
        lastShiftPoint = GetShiftPoint(mouseDownPos, splitManager.splitter.PreviousSplit.splitLine);

        // assume that we don't ever drag while a tangent is already being set
        if (splitManager.splitter.PreviousSplit.TangentWidth > 0)
        {
            Debug.Log("existing tangent on shift start");
            // one solution might be to lerp everything to default state and then start the tween.. but this might cause that large offsets get shifted away slowly, which might not give the player what they expect.
        }
        else
        {
            // With no tangent present the pull starts from zero; otherwise TangentValue keeps its
            // current value and the tween continues from there.
            this.TangentValue = 0;
        }
        // Tweens TangentValue to an absolute 1 over pullTangentTween.duration; this tween is not
        // stored in currentTween, so CancelTweens and FinishTween do not reach it.
        Go.to(this, pullTangentTween.duration, new GoTweenConfig()
            .floatProp("TangentValue", 1, false)
            .setEaseType(pullTangentTween.easeType)
        );

        StartShiftSound();
        // Both pointer trackers start at the press point, so nothing is shifted until the pointer
        // moves.
        trackedMousePos = mouseDownPos;
        mouseCurrentPos = mouseDownPos;
    }

    /// <summary>
    ///   Stops the input / drag mode. 
    /// </summary>
    public void EndShifting()
    {
        // Returning when no drag is active means a second call does not run the release logic
        // again.
        if (!this.isShifting)
        {
            return;
        }
        this.OnStopShifting();
    }
    private void LateUpdate()
    {
        if (splitManager.NumSplits > 0)
        {
            // Particles are moved only when some shift happened this frame; the sums are cleared
            // below in every case, so the next frame starts from zero.
            if (perFrameLeftShift.sqrMagnitude > 0 || perFrameRightShift.sqrMagnitude > 0)
            {
                foreach (SplittableParticleSystem ps in SplittableParticleSystem.particleSystems)
                {
                    ShiftParticleSystem(ps, splitManager.CurrentSplit, perFrameLeftShift, perFrameRightShift);
                }
            }
        }
        UpdateShiftSoundUpdate();
        perFrameRightShift = Vector2.zero;
        perFrameLeftShift = Vector2.zero;
    }

    /// <summary>
    /// Each fixed step first replays one queued unsplit and returns, so no drag runs in that step.
    /// Otherwise, while dragging, it measures the projected pointer delta, damps it past
    /// maxSplitDist and adds a pulled tangent. It then shifts the dragged side by +delta and the
    /// other side by -delta.
    /// </summary>
    void FixedUpdate()
    {
        if (queuedUnsplits > 0)
        {
            if (!splitManager.animator.IsBusy)
            {
                queuedUnsplits--;
                // With timeSpeedupPerQueuedSplit at 0.8, three queued unsplits run at 0.8, 0.64
                // and 0.512; the Max below keeps the scaler at 0.1 or more.
                queuedUnsplitTimeScaler *= timeSpeedupPerQueuedSplit;
                queuedUnsplitTimeScaler = Mathf.Max(0.1f, queuedUnsplitTimeScaler);
                TryUnsplit(false, queuedUnsplitTimeScaler);
                return;
            }
            else if (!splitManager.HasSplit)
            {
                queuedUnsplits = 0; // this shouldn't happen, but we might as well
            }
        }
        else
        {
            queuedUnsplitTimeScaler = 1.0f;
        }

        // Prints and then clears the classifier counters in each fixed step, so each print covers
        // one step.
        if (enableClassifierPerfLogs)
        {
            MeshClassifier.PrintPerfCounters();
            MeshClassifier.ClearPerfCounters();
        }

        if (this.isShifting)
        {
            SplitData split = splitManager.splitter.PreviousSplit;

            if (this.isShifting == false || split == null)
            {
                Debug.LogError("Something bad happened - we're shifting and there's no active split. Aborting.");
                this.isShifting = false;
                return;
            }

            this.trackedMousePos = GetWorldInputPoint();
            // MoveTowards caps pointer travel at maxSlideDist per fixed step: with 1.0 and a jump
            // of 3 units, the shift catches up over three steps.
            this.mouseCurrentPos = Vector3.MoveTowards(this.mouseCurrentPos, trackedMousePos, maxSlideDist);
            bool side = GetShiftSide();

            // A and B are the press point and the rate-limited pointer, both passed through
            // GetShiftPoint against the split line; B - A is the direction used to pull B back
            // when overslid.
            Vector3 A = GetShiftPoint(this.mouseDownPos, split.splitLine);
            Vector3 B = GetShiftPoint(this.mouseCurrentPos, split.splitLine);

            Vector2 delta = B - lastShiftPoint;

            int fc = Time.frameCount;
            // FixedUpdate can run several times in one rendered frame; a repeated step with no
            // movement returns early, while the first step of each frame still runs so the tangent
            // pull and overslide state keep updating.
            if (delta.sqrMagnitude == 0 && fc == lastFrameCount)
            {
                return;
            }

            lastFrameCount = fc;
            #region rails and overslide

            // Predicted left-minus-right separation after this step. Both delta terms have the
            // same sign, so this is leftShift - rightShift - 2*delta when side is true and +
            // 2*delta when it is false, matching the opposite shifts applied below.
            Vector2 totalShift = split.leftShift - split.rightShift + delta * ((side) ? (-1) : (1)) + -delta * ((side) ? (1) : (-1));
            float curTotalDist = totalShift.magnitude;

            if (curTotalDist > splitManager.maxSplitDist)
            {

                float over = curTotalDist - splitManager.maxSplitDist;
                // p falls from 1 toward 0 as the overshoot grows: with overslideScaler 1, an
                // overshoot of 1 gives p 0.5 and an overshoot of 3 gives 0.25; 1 - p drives the
                // line effect, the rumble and the undo button.
                float p = 1.0f / (overslideScaler * over + 1);

                split.lineVisuals.OverslideEffect = 1 - p;

                // p * over equals over / (overslideScaler * over + 1), so the shake grows with the
                // overshoot but stays below overshiftShakeScaler / overslideScaler.
                float shakeAmount = p * (over) * overshiftShakeScaler;
                GameController.instance.cameraController.shaker.Shake(shakeAmount, 0.2f);

                // B is pulled back toward A by half the overshoot minus over * p *
                // overslideFinalScaler. With max 4, a total of 6 and both scalers at 1: over is 2
                // and p is 1/3, so B moves back 1 - 2/3 = 1/3, and delta is then recomputed from
                // the moved B.
                float adjustedDist = (curTotalDist - splitManager.maxSplitDist) * 0.5f;

                adjustedDist -= over * p * overslideFinalScaler;
                Vector2 backMoveDir = B - A;
                B += (Vector3)backMoveDir.normalized * (-adjustedDist);
                delta = (B - lastShiftPoint) * 1.0f;
                OnOverslide(1 - p);
                undoButton.OnOverslide(1 - p);
            }
            else
            {
                split.lineVisuals.OverslideEffect = 0;
                OnOverslide(0);
                undoButton.OnOverslide(0);
            }
            // Storing the B that may have been pulled back makes the next delta relative to where
            // the shift actually went.
            lastShiftPoint = B;
            // Recomputed as the right side's shift after this step, for the range check below.
            curTotalDist = (split.rightShift + delta).magnitude;
            #endregion rails and overslide

            // we're "pulling out" a tangent here instead of tweening in, because
            // it's very hard to predict what sort of asymmetrical shifts (due to a rail) would do when tweened like this
            Vector2 dt = Vector2.zero;
            // The jitter factor is 1 plus the two sine values times slideRandomTangentJitter and
            // TangentValue, so it fades in together with the tangent pull.
            float jitterMult = 1.0f + (slideJitterSine1.GetValue(split.rightShift.magnitude) + slideJitterSine2.GetValue(split.rightShift.magnitude)) * slideRandomTangentJitter * TangentValue;
            // Right-side drags pull along +tangent and left-side drags along -tangent, with length
            // TangentValue * pullTangentAmount * jitter.
            if (side)
            {
                dt = (split.tangent *
                        TangentValue *
                        pullTangentAmount
                        * jitterMult
                    );
            }
            else
            {
                dt = (-split.tangent *
                        TangentValue *
                        pullTangentAmount
                        * jitterMult
                    );
            }
            // A step that would move the right side beyond 1.3 times maxSplitDist is skipped
            // entirely, leaving the split as it was for that step.
            if (curTotalDist < (splitManager.maxSplitDist * 1.3f))
            {
                // small hack to induce unevenly stretched tangents.. 
                // the problem is that the normal/tangent don't respond when bending,
                // which is desirable behavior for x,y shifting, if you want to pull
                // the line and create asymmetrically weird compensation tangents
                Vector2 tangentHack = Vector2.zero;
                // PerformShift adds deltaTangent to the side's tangent shift, so passing dt minus
                // the current tangent shift leaves that tangent shift equal to dt afterward.
                if (side)
                {
                    tangentHack = dt - split.rightTangentShift;
                }
                else
                {
                    tangentHack = dt - split.leftTangentShift;
                }
                // The dragged side moves by delta and gets the tangent; the other side moves by
                // -delta with no tangent, so the halves separate symmetrically.
                PerformShift(split, side, delta, tangentHack);
                PerformShift(split, !side, -delta, Vector2.zero);
                UpdateShiftSoundFixedUpdate(delta);


                // If any critter ends up inside a collider, both sides are shifted back by
                // colliderStabCorrection of delta; at 0.9 only 10% of the step remains.
                if (AnyCrittersInside())
                {
                    PerformShift(split, side, -delta * colliderStabCorrection, Vector2.zero);
                    PerformShift(split, !side, delta * colliderStabCorrection, Vector2.zero);
                }
            }
            else
            {
                Debug.LogWarning("shift went too far somehow. skipping!");
            }
            // The handle is refreshed after all shifts of the step, so it matches the final
            // offsets.
            split.lineVisuals.rightHandle.UpdateHandlePosition();
            this.lastShiftAmount = delta;
            this.lastShiftSide = side;
        }

    }
    /// <summary>
    /// Starting overslide (0 to positive) resets the smoothing and starts the rumble; ending it
    /// (positive to 0) stops the rumble with the default fade. While the rumble plays, each call
    /// feeds it the smoothed value.
    /// </summary>
    void OnOverslide(float val)
    {
        float oldVal = currentOverslide;
        currentOverslide = val;
        if (rumbleSound != null)
        {
            rumbleAudioParam = rumbleAudioSmoothing.GetValue(rumbleAudioParam, val);
            rumbleSound.InputParameter01 = rumbleAudioParam;
        }
        if (oldVal <= 0 && val > 0)
        {
            rumbleAudioParam = 0;
            rumbleAudioSmoothing.Reset();
            rumbleSound = AudioLibrary.sfx(AudioLibrary.instance.splitRumbleStart);
        }
        else if (oldVal > 0 && val <= 0)
        {
            if (rumbleSound != null)
            {
                rumbleSound.Stop(Globals.instance.rtpcFadeoutDefault, false);
                rumbleSound = null;
            }
        }
    }
    /// <summary>
    /// Returns true as soon as any registered critter reports being inside a collider, and false
    /// for an empty registry.
    /// </summary>
    private bool AnyCrittersInside()
    {
        foreach (var c in ObjectRegistry.allCritters)
        {
            if (c.IsInsideCollider)
            {
                return true;
            }

        }
        return false;
    }

    /// <summary>
    ///	  Returns true if the right side should be moved.
    /// </summary>
    public bool GetShiftSide()
    {
        return this.shiftSide;
    }
    /// <summary>
    /// Ends any drag first, then unsplits at once if allowed. If the animator is busy and
    /// queueIfBusy is set, running tweens are sped up by 1.5 and the request is counted for
    /// FixedUpdate to replay; other refused requests are dropped.
    /// </summary>
    public void TryUnsplit(bool queueIfBusy = false,float timeScaler = 1)
    {
        if (this.isShifting)
        {
            this.EndShifting();
        }
        this.isShifting = false;

        if (splitManager.CanUnsplit)
        {
            DoUnsplit(timeScaler);
        }
        else
        {
            if (splitManager.animator.IsBusy && queueIfBusy)
            {
                splitManager.animator.SpeedupTweens(1.5f);
                queuedUnsplits ++;
            }
        }

    }
    /// <summary>
    /// Release logic: plays the end sound only if a drag was active and re-enables the camera. It
    /// then settles the current split in one way only: it snaps back when overslid (if enabled), or
    /// aligns the closest snap pair, or settles along the normal.
    /// </summary>
    public void OnStopShifting()
    {
        if (this.isShifting)
        {
            // bit of a hack to make sure we've stopped sounds
            StopShiftSound();
        }
        this.isShifting = false;
        if (GameController.instance != null)
        {
            GameController.instance.cameraController.SetEnabled(true);
        }

        SplitData split = splitManager.CurrentSplit;



        if (split != null)
        {
            bool skipAlignment = false;
            // An overslid split clears its overslide effect and rumble. With
            // snapBackOvershiftedSplit set, it tweens to half of maxSplitDist along the normal, on
            // the side rightShift points to, and auto-alignment is skipped.
            if (split.ShiftDistance > splitManager.maxSplitDist)
            {

                split.lineVisuals.OverslideEffect = 0;
                OnOverslide(0);

                if (Globals.instance.snapBackOvershiftedSplit)
                {
                    float pullDirection = Mathf.Sign(Vector2.Dot(split.rightShift, split.normal)) * 0.5f;
					ShiftTween(split, true, overshiftResetTween.duration, overshiftResetTween.easeType, pullDirection, 0, true);
                    skipAlignment = true;
                }

            }
            {
                // auto-align left-right bodies of ledges to auto unsplit

                if (skipAlignment == false)
                {
                    bool didAlign = false;
                    if (enableAutoAlign)
                    {
                        CameraController cam = GameController.instance.cameraController;
                        bool arActive = GameController.instance.arController != null;
                        // Candidate snap points produced by the cut; only points on screen are
                        // compared.
                        FastValueList<Vector3> pts = split.cutOutput.snapPoints;

                        float bestDist = float.MaxValue;
                        Vector3 bestPos = Vector2.zero;
                        Vector3 bestMatchPos = Vector2.zero;

                        // Shifts as they stand at release; each candidate pair is compared with
                        // these shifts applied both ways round.
                        Vector3 leftShiftSettled = split.leftShift;
                        Vector3 rightShiftSettled = split.rightShift;
                        for (int i = 0; i < pts.length; i++)
                        {
                            Vector3 leftP = pts[i];
                            if (cam.IsPointOnscreen(leftP) == false) { continue; }
                            // j starts at i, so each unordered pair is tested once, including a
                            // point paired with itself, whose distance is the gap between the two
                            // shifts.
                            for (int j = i; j < pts.length; j++)
                            {
                                Vector3 rightP = pts[j];
                                if (cam.IsPointOnscreen(rightP) == false) { continue; }

                                // With an AR controller present, only points at nearly equal depth
                                // are paired.
                                if (arActive == true && Mathf.Approximately(leftP.z, rightP.z) == false)
                                {
                                    Debug.Log("Skipping point. z " + leftP.z + " vs " + rightP.z);
                                    continue;
                                }

                                float dist = 0;


                                // two diff shift points to cover u-turns
                                dist = Vector3.Distance(leftP + leftShiftSettled, rightP + rightShiftSettled);
                                if (dist < bestDist)
                                {
                                    bestDist = dist;
                                    bestPos = leftP + leftShiftSettled;
                                    bestMatchPos = rightP + rightShiftSettled;
                                }

                                // The second pairing swaps which shift each point receives, so
                                // ledges that passed each other can still match.
                                dist = Vector3.Distance(leftP + rightShiftSettled, rightP + leftShiftSettled);
                                if (dist < bestDist)
                                {
                                    bestDist = dist;
                                    bestPos = rightP + leftShiftSettled;
                                    bestMatchPos = leftP + rightShiftSettled;
                                }


                                DebugUtil.DebugDrawCircle(leftP + leftShiftSettled, 0.1f, Color.red, 10);
                                DebugUtil.DebugDrawCircle(leftP + rightShiftSettled, 0.1f, Color.green, 10);
                            }
                        }

                        float threshold = autoAlignDistanceThreshold;
                        // A split already within splitRealignThreshold of zero falls back to its
                        // own center as the match when no snap pair came within the threshold, so
                        // a nearly closed split still closes.
                        if (split.ShiftDistance < splitRealignThreshold && bestDist >= threshold)
                        {
                            bestDist = split.ShiftDistance;
                            bestPos = split.center + split.leftShift;
                            bestMatchPos = split.center + split.rightShift;
                        }

                        // bestDist stays at MaxValue only when no on-screen pair existed and the
                        // near-zero fallback did not apply.
                        if (bestDist < float.MaxValue)
                        {
                            Debug.Log("closest snap dist: " + bestDist);
                            if (bestDist < threshold)
                            {
                                Debug.Log("GOOD snap dist. snapping.");
                                // mainAmount is the right shift length over half of maxSplitDist,
                                // signed by its side of the normal; customAmount adds half the gap
                                // between the matched points, scaled and signed the same way.
                                float mainAmount = (split.rightShift.magnitude / (splitManager.maxSplitDist * 0.5f)) * Mathf.Sign(Vector3.Dot(split.rightShift, split.normal));
                                Vector2 delta = bestPos - bestMatchPos;
                                float customAmount = (((delta.magnitude * 0.5f) / (splitManager.maxSplitDist * 0.5f))) * Mathf.Sign(Vector2.Dot(delta, split.normal));
                                float amount = mainAmount + customAmount;

                                // The duration scales with the remaining gap: a distance of zero
                                // snaps in 0.1 seconds, and a distance at the threshold takes the
                                // full autoAlignTween duration.
                                float snapDuration = Mathf.Lerp(0.1f, autoAlignTween.duration, bestDist / threshold);
                                // ShiftTween multiplies by maxSplitDist, so amount * 0.5 aims the
                                // right shift at its signed length plus half the signed gap. With
                                // max 4, a right shift of 1 and a gap of 0.6 along the normal,
                                // amount is 0.65 and the target is 1.3; the left side moves by the
                                // opposite amount.
                                var goTo = ShiftTween(split, true, snapDuration, autoAlignTween.easeType, amount * 0.5f, 0, true);
                                // An amount this small means the split is closing to zero, so the
                                // unsplit runs once the snap tween completes.
                                if (Mathf.Abs(amount) < 0.01f && enableAutoAlignUnsplit)
                                {
                                    goTo.setOnCompleteHandler(x =>
                                    {
                                        splitManager.Unsplit(0, true);
                                    });
                                }
                                didAlign = true;
                            }
                        }
                    }

                    if (didAlign == false)
                    {
                        // This amount works out to right length over maxSplitDist, so after
                        // ShiftTween's multiply the right shift is turned onto the normal with its
                        // length and sign kept. The tangents tween to zero unless ARReleaseHack is
                        // set.
                        float amount = (split.rightShift.magnitude * 0.5f / (splitManager.maxSplitDist * 0.5f)) *
                            Mathf.Sign(Vector3.Dot(split.rightShift, split.normal));
                        float tangAmount = 0;
                        if (ARReleaseHack)
                        {
                            tangAmount = split.TangentWidth * 0.5f;
                        }
                        ShiftTween(split, true, 1.0f, GoEaseType.ExpoOut, amount, tangAmount, true);
                    }
                }
            }
        }
    }


    /// <summary>
    ///   Translates everything on the given side of the split by deltaShift plus deltaTangent,
    ///   and records the shift on the split.
    /// </summary>
    public void PerformShift(SplitData split, bool shiftSide, Vector2 deltaShift, Vector2 deltaTangent)
    {
        FastList<SplittableMesh> meshes = null;
        FastList<BaseArea.SubArea> subAreas = null;
        // Objects move by the sum, while deltaShift and deltaTangent are also recorded separately
        // on the split, so the plain shift and the tangent part can be told apart later.
        Vector2 totalShift = deltaShift + deltaTangent;

        // [Section]      Aggregate information about the shift
        if (shiftSide)
        {
            meshes = split.rightList;
            subAreas = split.areaOutput.rightList;
            split.rightShift += deltaShift;
            split.rightTangentShift += deltaTangent;
            split.rightOffset += totalShift;
            perFrameRightShift += totalShift;
        }
        else
        {
            meshes = split.leftList;
            subAreas = split.areaOutput.leftList;
            split.leftShift += deltaShift;
            split.leftTangentShift += deltaTangent;
            split.leftOffset += totalShift;
            perFrameLeftShift += totalShift;
        }

        // [Section]  Shift meshes (graphics and physics shapes)
        CameraController cameraController = GameController.instance.cameraController;
        // hardcoded forward splits
        float camz = GameController.instance.cameraController.xform.position.z;
        float farClip = cameraController.cam.farClipPlane;
        float forwardScaler = 15f / farClip;
        bool arphysics = GameController.instance.arController != null;
        for (int i = 0; i < meshes.Count; i++)
        {
            // forwardFactor reduces to (z - camz) / 15, so a mesh 15 units in front of the camera
            // moves by the full shift and one 7.5 units in front moves by half; with an AR
            // controller every mesh moves by the full shift.
            float forwardFactor = (meshes[i].xform.position.z - camz) / farClip / forwardScaler;
            if (arphysics)
            {
                forwardFactor = 1;
            }
            Vector3 pos = meshes[i].xform.position;
            pos.x += totalShift.x * forwardFactor;
            pos.y += totalShift.y * forwardFactor;
            meshes[i].xform.position = pos;
        }

        // [Section] Shift (pure) areas. (This must be done after meshes, in case underlying meshes have moved causing a mismatch) 
        Vector3 deltaShiftVec = (Vector3)totalShift;
        for (int i = 0; i < subAreas.Count; i++)
        {
            subAreas[i].ApplyOffset(deltaShiftVec);
        }

        // [Section]  Shift Interactive Objects (buttons, spinners, etc.)
        for (int i = 0; i < WorldObject.objectList.Count; i++)
        {
            WorldObject interactiveObj = WorldObject.objectList[i];
            // Objects flagged skipOnManualShift are not moved by this method.
            if (interactiveObj.skipOnManualShift)
            {
                continue;
            }
            bool side = false;

            // Background objects test their offset position against the split, while other objects
            // decide their own side from the split line.
            if(interactiveObj.isBackground)
            {
                side = split.GetSide(interactiveObj.xform.position + interactiveObj.localOffset);
            }
            else
            {
                side = interactiveObj.GetSide(split.splitLine);
            }

            if (side == shiftSide)
            {
                interactiveObj.xform.Translate(totalShift, Space.World);
            }
        }

        // [Section] Shift Ropes
        for (int i = 0; i < ObjectRegistry.ropes.Count; i++)
        {
            Rope rope = ObjectRegistry.ropes[i];
            if (!rope.slideWithWorld)
            {
                continue;
            }
            // Only segments on the shifted side move, each by the shift times the rope's
            // worldSlideScaler.
            Vector2 worldShift = (totalShift * rope.worldSlideScaler);
            for (int j = 0; j < rope.numSegments; j++)
            {
                Rope.RopeSegment point = rope.segments[j];
                bool side = split.GetSide(point.position);
                if (side == shiftSide)
                {
                    point.position += worldShift;
                }
            }
        }

        // [Section] Callbacks
        if (splitManager.OnShift != null)
        {
            // Listeners receive the combined shift, including the tangent part.
            splitManager.OnShift(split, shiftSide, totalShift);
        }

        // The dynamic split runs after every call, so a drag step with the collider correction
        // triggers it four times.
        GameController.instance.splitManager.dynamicSplitter.DoDynamicSplit(true);
    }

    public bool IsTweening
    {
        get { return this.currentTween != null && this.currentTween.state == GoTweenState.Running; }
    }
    /// <summary>
    /// Completes the tween before dropping the reference, whereas CancelTweens destroys it without
    /// completing.
    /// </summary>
    public void FinishTween()
    {
        if (currentTween != null)
        {
            currentTween.complete();
            currentTween = null;
        }
    }
    /// <summary>
    /// TweenVal and the two tangent values are animated by name in ShiftTween's GoKit config; its
    /// update callback turns their change since the previous update into incremental shifts.
    /// </summary>
    public Vector2 TweenVal
    {
        get;
        set;
    }
    public Vector2 TweenLeftTangentVal
    {
        get;
        set;
    }
    public Vector2 TweenRightTangentVal
    {
        get;
        set;
    }
    public GoTween ShiftTween(SplitData data,
        bool side,
        float duration,
        GoEaseType easeType,
        float shiftVal,
        float tangentVal,
        bool shiftBoth = false,
        GoUpdateType updateTime = GoUpdateType.Update)
    {
        // Cancelling first keeps at most one shift tween running; a cancelled tween stops applying
        // shifts partway, leaving the split wherever it had got to.
        this.CancelTweens();

        // shiftVal counts in units of maxSplitDist along the normal and sets an absolute target
        // for the chosen side, not an offset: with max 4 and shiftVal 0.5, that side ends at
        // normal * 2.
        Vector2 shiftVec = data.normal * shiftVal * splitManager.maxSplitDist;
        Vector2 lastT = (side) ? (data.rightShift) : (data.leftShift);
        this.TweenVal = lastT;

        // The tangent targets are tangent * tangentVal for the right side and its negation for the
        // left side; each starts from that side's current tangent shift.
        Vector2 tangentShift = data.tangent * tangentVal;
        Vector2 lastTang = data.rightTangentShift;
        this.TweenRightTangentVal = lastTang;
        Vector2 tangentShiftLeft = -data.tangent * tangentVal;
        Vector2 lastTangLeft = data.leftTangentShift;
        this.TweenLeftTangentVal = lastTangLeft;

        // Each update shifts by the change since the previous update, so the deltas add up to
        // target minus start; with shiftBoth the other side gets the opposite shift plus its own
        // tangent delta.
        System.Action<AbstractGoTween> f = (x) =>
        {
            Vector2 newPos = TweenVal;
            Vector2 delta = newPos - lastT;

            Vector2 newTangLeft = TweenLeftTangentVal;
            Vector2 dtLeft = newTangLeft - lastTangLeft;
            Vector2 newTangRight = TweenRightTangentVal;
            Vector2 dtRight = newTangRight - lastTang;
            PerformShift(data, side, delta, (side) ? dtRight : dtLeft);
            if (shiftBoth)
            {
                PerformShift(data, !side, -delta, (side) ? dtLeft : dtRight);
            }
            data.lineVisuals.rightHandle.UpdateHandlePosition();
            lastT = newPos;
            lastTangLeft = newTangLeft;
            lastTang = newTangRight;
        };

        currentTween = Go.to(this, duration, new GoTweenConfig()
            .vector2Prop("TweenVal", shiftVec, false)
            .vector2Prop("TweenLeftTangentVal", tangentShiftLeft, false)
            .vector2Prop("TweenRightTangentVal", tangentShift, false)
            .setEaseType(easeType)
            .setUpdateType(updateTime)
            .onUpdate(f)
        );
        return currentTween;
    }

    public void CancelTweens()
    {
        if (currentTween != null)
        {
            currentTween.destroy();
            currentTween = null;
        }
    }
    /// <summary>
    ///		World position of input sutable to match exacly with split shifting. 
    /// </summary>
    private Vector3 GetWorldInputPoint(int touchIndex = 0)
    {
        // A tutorial transform overrides touch input; failing that, an AR controller converts the
        // touch, and only otherwise is the screen point unprojected.
        if (tutorialInputTransform != null)
        {
            return tutorialInputTransform.position;
        }
        else if (GameController.instance.arController != null)
        {
            return GameController.instance.arController.GetShiftPoint(TouchUtil.TouchPosition(touchIndex));
        }
        return GetWorldPoint(TouchUtil.TouchPosition(touchIndex));
    }

    /// <summary>
    ///  Gets the world point at the given input position. 
    /// </summary>
    public Vector3 GetWorldPoint(Vector2 inputPos)
    {
        Vector3 startPos = inputPos;
        // Using minus the camera z as the depth puts the point on the world plane z = 0 when the
        // camera faces +z from a negative z; for example, a camera at z -10 gives a depth of 10.
        startPos.z = -this.inputCamera.transform.position.z;
        Vector3 worldPos = this.inputCamera.ScreenToWorldPoint(startPos);
        return worldPos;
    }
    private Vector3 GetShiftPoint(Vector3 input, LineSegment splitLine)
    {
        Vector2 dir = LineSegment.DirectionToLineSegment(splitLine.start, splitLine.end, input);
        float dist = splitLine.DistanceToPoint(input);

        // Moves the input by its distance to the split line along the normalized direction from
        // DirectionToLineSegment; because of Abs, only dir sets which way it moves.
        Vector2 newPos = (Vector2)input - (dir.normalized * Mathf.Abs(dist));
        return newPos;
    }
    public void DoUnsplit(float timeScaler = 1)
    {
        splitManager.Unsplit(timeScaler);
    }
    /// <summary>
    /// One buffer is shared by all particle systems; GetParticles fills at most its 256 entries, so
    /// at most that many particles per system are read and written back.
    /// </summary>
    static ParticleSystem.Particle[] shiftedParticles = new ParticleSystem.Particle[256];

    /// <summary>
    ///   Translates a worldSpace particlesystem similar to shifting tile objects.
    /// </summary>
    private void ShiftParticleSystem(SplittableParticleSystem particleSystem, SplitData splitData, Vector3 leftShift, Vector3 rightShift)
    {
        // Side tests use the split line at the emitter's depth.
        LineSegment lineHere = splitData.GetLineAtZ(particleSystem.xform.position.z);
        float scaler = particleSystem.slideScaler;
        float velocityScaler = particleSystem.slideVelocityScaler;
        bool doVelocity = velocityScaler != 0;

        int count = particleSystem.system.GetParticles(shiftedParticles);
        for (int i = 0; i < count; i++)
        {
            Vector3 particlePos = shiftedParticles[i].position;
            bool side = lineHere.GetSide(particlePos);
            if (side == true)
            {
                particlePos += rightShift * scaler;
                if (doVelocity)
                {
                    shiftedParticles[i].velocity = shiftedParticles[i].velocity + (rightShift * velocityScaler);
                }
            }
            else
            {
                particlePos += leftShift * scaler;
                if (doVelocity)
                {
                    shiftedParticles[i].velocity = shiftedParticles[i].velocity + (leftShift * velocityScaler);
                }
            }
            shiftedParticles[i].position = particlePos;
        }
        particleSystem.system.SetParticles(shiftedParticles, count);



        // also slide the transform if needed
        if (particleSystem.slideEmitter)
        {
            float camz = GameController.instance.gameCamera.transform.position.z;
            Vector3 worldPos = particleSystem.xform.position;
            bool side = lineHere.GetSide(worldPos);
            // The emitter moves by its side's shift times 1 - z/camz: with the camera at z -10, an
            // emitter at z 0 moves by the full shift and one at z 10 by double. A camera at z 0
            // gives a factor of 1.
            float p = camz != 0 ? 1 - worldPos.z / camz : 1;


            Vector3 pos = particleSystem.xform.localPosition;
            pos += ((side) ? rightShift : leftShift) * p;
            particleSystem.xform.localPosition = pos;
        }
    }

    #region Shift Sound Manipulation

    /// <summary>
    /// Clears the smoothing and the summed delta so the new sound starts at zero intensity; the
    /// updates before and after creating the instance write that zero into the current shiftSound.
    /// </summary>
    public void StartShiftSound()
    {
        shiftSoundDelta = Vector2.zero;
        shiftSoundMagnitude = 0;
        shiftSoundSmoothing.Reset();
        UpdateShiftSoundUpdate();
        shiftSound = AudioLibrary.sfx(AudioLibrary.instance.shiftStart);
        shiftSoundDelta = Vector2.zero;
        UpdateShiftSoundUpdate();
    }
    public void StopShiftSound()
    {
        AudioLibrary.sfx(AudioLibrary.instance.shiftEnd);
    }
    /// <summary>
    /// Runs from LateUpdate: it smooths the drag distance summed over the frame's fixed steps into
    /// a 0..1 value, zeroes values under 0.0001, feeds the result to the sound, and clears the sum.
    /// </summary>
    public void UpdateShiftSoundUpdate()
    {
        if (isShifting == false)
        {
            return;
        }
        shiftSoundMagnitude = shiftSoundSmoothing.GetValue(shiftSoundMagnitude, shiftSoundDelta.magnitude * dragSpeedSoundScaler);
        shiftSoundMagnitude = Mathf.Clamp01(shiftSoundMagnitude);
        if (shiftSoundMagnitude < 0.0001f)
        {
            shiftSoundMagnitude = 0;
        }
        if (shiftSound != null)
        {
            shiftSound.InputParameter01 = shiftSoundMagnitude;
        }

        shiftSoundDelta = Vector2.zero;
    }
    /// <summary>
    /// Called once per shift step in FixedUpdate, so LateUpdate sees the total movement for the
    /// frame.
    /// </summary>
    public void UpdateShiftSoundFixedUpdate(Vector2 delta)
    {
        shiftSoundDelta += delta;
    }

    #endregion Shift Sound Manipulation


    #region Classifier debug methods

    /// <summary>
    /// Classifies every enabled SplittableMesh against a given line and draws the results: blue for
    /// left, red for intersecting and green for right. The yellow guide line extends 200 units past
    /// both ends.
    /// </summary>
    private void DrawClassifierDebug(Vector2 posOne, Vector2 posTwo)
    {
        MeshClassifier.Output output = new MeshClassifier.Output();
        var testSplit = new LineSegment(posOne, posTwo);
        Vector2 dir = (posTwo - posOne).normalized;
        Debug.DrawLine(posOne + (dir * 200), posTwo - (dir * 200), Color.yellow);

        var meshesList = FindObjectsOfType<SplittableMesh>();
        foreach (var mesh in meshesList)
        {
            if (!mesh.enabled) continue;
            MeshClassifier.ClassifyMesh(mesh, testSplit, output);
        }

        foreach (var mesh in output.leftList)
        {
            DebugUtil.DebugDrawMesh(mesh.meshFilter.sharedMesh, mesh.transform, Color.blue);
        }
        foreach (var mesh in output.intersectionList)
        {
            DebugUtil.DebugDrawMesh(mesh.meshFilter.sharedMesh, mesh.transform, Color.red);
        }
        foreach (var mesh in output.rightList)
        {
            DebugUtil.DebugDrawMesh(mesh.meshFilter.sharedMesh, mesh.transform, Color.green);
        }
    }

    #endregion Classifier debug methods
}
