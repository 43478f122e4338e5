/*
 * Plays the split and unsplit animations for a SplitData. A split gets a camera shake and a jitter
 * tween whose sign is picked at random. An unsplit gets a shift tween whose length scales with how
 * far the split was shifted. isBusy stays true from BeginAnimation until the tween's completion
 * runs EndAnimation, and SplitManager reads IsBusy to decide whether to queue new splits.
 */
using System;
using UnityEngine;

public class SplitAnimator : MonoBehaviour
{
    private bool isBusy;
    public float unsplitDuration = 0.5f;
    public GoEaseType unsplitEase = GoEaseType.ExpoInOut;
    public GoUpdateType easeUpdateType = GoUpdateType.TimeScaleIndependentUpdate;
    public bool isUnsplitting;
    public float splitJitterTangentOffset = 0.2F;
    public float splitShakeMagnitude = 0.5F;
    public float splitShakeDuration = 0.2F;
    public float minimumDistanceScaler = 0.1F;
    public float minimumUnsplitDuration = 0.2F;
    [Tooltip("Time will be stopped on unsplit if the split is shifted at least this far.")]
    public float shiftDistTimeStopMinimum = 0.05f;
    public SplitManager splitManager;
    public RandomSettings splitJitter;
    public SuperSimpleTweenSettings splitJitterTween;

    public GoEaseType unsplitEaseOverride;

    public bool overrideUnsplitEase;

    public bool IsBusy
    {
        get { return isBusy; }
    }

    public event Action OnBeginAnim;
    /// <summary>
    /// Invoked when OnComplete is called for the active tween.
    /// </summary>
    public event Action<SplitData> OnCompleteAnim;

    public void AnimateSplit(SplitData data)
    {
        GameController.instance.cameraController.shaker.Shake(splitShakeMagnitude, splitShakeDuration);

        PerformSplitJitter(data);
    }

    public void PerformSplitJitter(SplitData data, float forceValue = 0f)
    {
        // A nonzero forceValue replaces the random value from splitJitter, and the sign is then
        // flipped with even odds, so a force of 0.3 becomes 0.3 or -0.3.
        var jitterForce = 
            ((forceValue != 0f) ? forceValue : splitJitter.GetValue()) 
            * ((UnityEngine.Random.value < 0.5f) ? 1f : -1f);

        if(Mathf.Abs(jitterForce) > 0f)
        {
            splitManager.input.ShiftTween(data, true, splitJitterTween.duration, splitJitterTween.easeType, jitterForce, splitJitterTangentOffset, true);
        }
    }

    public void AnimateUnsplit(SplitData data, float timeScaler = 1f, bool stopTime = true)
    {
        var currentUnsplitDuration = unsplitDuration;
        isUnsplitting = true;

        // Time is only stopped for shifts longer than shiftDistTimeStopMinimum, and BeginAnimation
        // also requires Globals.instance.stopTimeOnUnsplit.
        var doStopTime = data.ShiftDistance > shiftDistTimeStopMinimum && stopTime;

        BeginAnimation(doStopTime);

        GoEaseType easeType = unsplitEase;
        var distScaler = 1f;

        // Equal offsets mean nothing was shifted, so a fixed 0.1 is used instead of the distance
        // ratio.
        if(data.leftOffset == data.rightOffset)
        {
            distScaler = 0.1f;
        }
        else
        {
            // ShiftDistance 10 with maxSplitDist 20 gives 0.5, so an unsplitDuration of 0.5
            // becomes 0.25, which passes the 0.2 minimum. A shift of 1 gives 0.05, which is raised
            // to minimumDistanceScaler.
            distScaler = Mathf.Clamp01(data.ShiftDistance / splitManager.maxSplitDist);
            distScaler = Mathf.Max(minimumDistanceScaler, distScaler);
        }

        currentUnsplitDuration *= timeScaler;
        currentUnsplitDuration *= distScaler;

        currentUnsplitDuration = Mathf.Max(currentUnsplitDuration, minimumUnsplitDuration);

        data.lineVisuals.AnimateDestroy(currentUnsplitDuration);

        if (currentUnsplitDuration > 0f)
        {
            if (overrideUnsplitEase)
            {
                easeType = unsplitEaseOverride;
                // The doubling comes after the minimum clamp, so the overridden ease runs at least
                // twice minimumUnsplitDuration.
                currentUnsplitDuration *= 2f;
            }

            currentShiftTween = splitManager.input.ShiftTween(
                data, true,
                currentUnsplitDuration, easeType, 0f,
                0f, true, easeUpdateType
            );
            currentShiftTween.setOnCompleteHandler(x =>
            {
                FinishAnimateUnfold(data);
            });
        }
        else
        {
            FinishAnimateUnfold(data);
        }
    }
    /// <summary>
    /// OnCompleteAnim fires before isUnsplitting is cleared, so handlers still see it as true.
    /// </summary>
    void FinishAnimateUnfold(SplitData foldData)
    {
        EndAnimation(foldData);
        currentShiftTween = null;
        isUnsplitting = false;
    }

    /// <summary>
    /// Only affects the tween from AnimateUnsplit. Once it finishes, the reference is null and this
    /// does nothing.
    /// </summary>
    public void SpeedupTweens(float scaler = 2f)
    {
        if(currentShiftTween != null)
        {
            currentShiftTween.timeScale = scaler;
        }
    }

    GoTween currentShiftTween;
    void BeginAnimation(bool stopTime = true)
    {
        isBusy = true;

        if(Globals.instance.stopTimeOnUnsplit && stopTime)
        {
            SlowdownUtil.TweenTimeScale(0f, 0, GoEaseType.ExpoOut);
        }

        // Runs before AnimateUnsplit creates its own tween, so only earlier input tweens are
        // cancelled.
        splitManager.input.CancelTweens();

        if (OnBeginAnim != null)
        {
            OnBeginAnim();
        }
    }

    void EndAnimation(SplitData foldData)
    {
        isBusy = false;
        // Time scale goes back to 1 whenever the global flag is set and the game isn't paused,
        // even if this unsplit skipped stopping time.
        if(Globals.instance.stopTimeOnUnsplit && !GameController.instance.isPaused)
        {
            SlowdownUtil.TweenTimeScale(1f, 0, GoEaseType.ExpoOut);
        }

        if (OnCompleteAnim != null)
        {
            OnCompleteAnim(foldData);
        }
    }
}
