/*
 * Coordinates splitting and unsplitting around the stack of SplitData held by the splitter. A
 * Split request that arrives while the animator is busy or an input tween is running is stored,
 * and Update retries it each frame until it can run. Unsplit animates the split from
 * splitter.PreviousSplit. The animator's completion event then drives OnFinishUnsplitAnim, which
 * calls splitter.Unsplit and returns the split's visuals and data to their pools. GetSplitPosition
 * and GetUnsplitPosition map points through every split's offsets, in forward and reverse order.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SplitManager : MonoBehaviour
{
    public Splitter splitter;
    public SplitPreviewer previewer;
    public SplitAnimator animator;
    public ShiftInputManager input;
    public DynamicSplitter dynamicSplitter;

    public int maxSplits = 3;
    public float maxSplitDist = 20f;

    public System.Action<SplitData> OnPerformSplit;
    public System.Action<SplitData> OnUnSplit;
    public System.Action<SplitData, bool, Vector2> OnShift;

    public bool HasSplit
    {
        get
        { 
            return splitter.splitStack.Count > 0;
        }
    }

    public SplitData CurrentSplit
    {
        get
        {
            return splitter.PreviousSplit;
        }
    }

    public int NumSplits
    {
        get
        {
            return splitter.splitStack.Count;
        }
    }

    public SplitData GetSplit(int index)
    {
        return splitter.splitStack[index];
    }

    public bool CanSplit
    {
        get
        {
            // Below maxSplits a split is always allowed. At or above it, a split is allowed only
            // while a current split exists and is not used.
            return (
                splitter.splitStack.Count < maxSplits || (CurrentSplit != null && !CurrentSplit.IsUsed)
            );
        }
    }

    private float startupTime;
    void Awake()
    {
        // Split times are stored relative to this, so a split made 3 seconds after Awake records
        // 3.
        startupTime = Time.time;
    }

    void Update()
    {
        CheckQueuedSplit();
    }

    void AbortAnimations()
    {
        if(input.IsTweening)
        {
            input.FinishTween();
        }
    }

    /// <summary>
    /// Only one pending request is kept. A second Split call while busy overwrites the endpoints of
    /// the first.
    /// </summary>
    bool queuedSplit = false;
    Vector2 queuedSplitStart;
    Vector2 queuedSplitEnd;
    void QueueSplit(Vector2 v0, Vector2 v1)
    {
        queuedSplit = true;
        queuedSplitStart = v0;
        queuedSplitEnd = v1;
    }

    void CheckQueuedSplit()
    {
        if(queuedSplit && !ShouldQueue)
        {
            // Runs with unsplitUnusedLines false, whatever the original call passed.
            Split(queuedSplitStart, queuedSplitEnd, false);
            queuedSplit = false;
        }
    }

    public bool ShouldQueue
    {
        get{
            if(animator.IsBusy)
            {
                return true;
            }

            if(input.IsTweening)
            {
                return true;
            }


            return false;
        }
    }

    public void Split(Vector2 v0, Vector2 v1, bool unsplitUnusedLines = false)
    {
        // A running input tween is finished before the busy check. The request is still queued if
        // the animator is busy or the input still reports tweening.
        AbortAnimations();

        if(ShouldQueue)
        {
            QueueSplit(v0, v1);
            return;
        }

        // Nudging v1 by 0.001 keeps the endpoints from sharing a nearly equal x or y.
        if(Mathf.Approximately(v0.y, v1.y))
        {
            v1.y += 0.001f;
        }
        if(Mathf.Approximately(v0.x, v1.x))
        {
            v1.x += 0.001f;
        }

        bool stayInBottom = false;
        // Endpoints are swapped into a fixed order. Without handleOnOtherSide, v0=(0,0) and
        // v1=(5,3) give stayInBottom true, so v0 becomes (5,3). With it, the swap happens when v0
        // is the higher point.
        if(Globals.instance.consistentCutDirection)
        {
            if(Globals.instance.handleOnOtherSide)
            {
                stayInBottom = 
                    v0.y > v1.y || 
                    (v0.y == v1.y && v0.x > v1.x);
            }
            else
            {
                stayInBottom = 
                    v0.y < v1.y || 
                    (v0.y == v1.y && v0.x < v1.x);
            }

            if(stayInBottom)
            {
                var tmp = v1;
                v1 = v0;
                v0 = tmp;
            }
        }

        input.CancelTweens();
        // The existing split's visuals are told about the new split before splitter.Split creates
        // it.
        if(CurrentSplit != null && CurrentSplit.lineVisuals != null)
        {
            CurrentSplit.lineVisuals.OnNewSplitCreated();
        }
        var split = splitter.Split(v0, v1, stayInBottom);
        split.time = Time.time - startupTime;
        splitter.PlaceFoldLine(split, stayInBottom);


        animator.AnimateSplit(split);

        AudioLibrary.sfx(AudioLibrary.instance.split);

        if(OnPerformSplit != null)
        {
            OnPerformSplit(split);
        }

        AnalyticsTracker.OnSplit(splitter.splitStack.Count);
    }

    public bool CanUnsplit
    {
        get
        {
            // A split that is still animating blocks unsplitting, even when splits remain.
            return !animator.IsBusy && HasSplit;
        }
    }

    public void Unsplit(float timeScaler = 1f, bool stopTime = true)
    {
        var split = splitter.PreviousSplit;
        // The one-argument overload matches Action<SplitData>, and the handler removes itself when
        // it runs.
        animator.OnCompleteAnim += OnFinishUnsplitAnim;

        AudioLibrary.sfx(AudioLibrary.instance.splitUndo);

        animator.AnimateUnsplit(split, timeScaler, stopTime);
    }

    /// <summary>
    /// OnUnSplit listeners receive the data before splitter.Unsplit runs and before the data and
    /// its line visuals are reset and returned to the pools.
    /// </summary>
    void OnFinishUnsplitAnim(SplitData data, bool revealOldSplit)
    {
        if(OnUnSplit != null)
        {
            OnUnSplit(data);
        }

        animator.OnCompleteAnim -= OnFinishUnsplitAnim;
        splitter.Unsplit();

        if(data != null)
        {
            data.lineVisuals.PoolReset();
            splitter.splitLineObjectPool.PutObject(data.lineVisuals.gameObject);
            data.PoolReset();
            GlobalPools.splitDataPool.PutObject(data);
        }

        // Only the split that is current after splitter.Unsplit is considered, and a locked one is
        // not re-enabled here.
        if(CurrentSplit != null && revealOldSplit && !CurrentSplit.locked)
        {
            CurrentSplit.lineVisuals.ShowEnabled(true);
        }
    }
    // 2 overloads so that its more simple when passing directly as an event callback
    void OnFinishUnsplitAnim(SplitData data)
    {
        OnFinishUnsplitAnim(data, true);
    }


    /// <summary>
    /// Each pass unsplits without stopping time, waits until the animator is idle, then waits one
    /// more frame. The default timeScaler of 2 doubles unsplitDuration, so 0.5 becomes 1 before
    /// distance scaling.
    /// </summary>
    public IEnumerator UnsplitAllSequence(float timeScaler = 2f)
    {
        while(CurrentSplit != null)
        {
            Unsplit(timeScaler, false);
            while(animator.IsBusy)
            {
                yield return null;
            }
            yield return null;
        }
    }

    public void PreviewFold(Vector2 from, Vector2 to)
    {
        previewer.UpdateFoldLines(from, to, 0f);
    }

    public bool IsSplitValid(Vector3 v0, Vector3 v1)
    {
        return true;
    }

    public Vector3 GetSplitPosition(Vector3 worldPos)
    {
        // Offsets are added starting from index 0. Each split adds rightOffset or leftOffset
        // depending on which side the point is on so far, and only x and y change. One split with
        // rightOffset (2,0) maps a right-side point (1,1) to (3,1).
        for(int i = 0;i < splitter.splitStack.Count;++i)
        {
            var split = splitter.splitStack[i];
            if(split.GetSide(worldPos))
            {
                worldPos.x += split.rightOffset.x;
                worldPos.y += split.rightOffset.y;
            }
            else
            {
                worldPos.x += split.leftOffset.x;
                worldPos.y += split.leftOffset.y;
            }
        }

        return worldPos;
    }


    public Vector3 GetUnsplitPosition(Vector3 worldPos)
    {
        // Walks the stack from the last index down, subtracting each offset, so offsets come off
        // in the reverse order that GetSplitPosition added them.
        for(int i = splitter.splitStack.Count-1;i >= 0;--i)
        {
            var split = splitter.splitStack[i];
            var side = split.GetSide(worldPos);

            // need to project onto the tangent line if we extended into it.
            // pretty hacky but just do it for left and right tangent lines and project the 
            // position if it falls on either side of the tangent line, regardless of squareness or roundness
            if(!split.locked && split.TangentWidthSqr > 0)
            {
                var dist = split.splitLine.DistanceToPoint(worldPos);
                var tangentShiftDist = (side ? split.rightTangentShift : split.leftTangentShift).sqrMagnitude;

                // Compares squared lengths. A point 1 unit from the line, with a tangent shift of
                // length 2 (squared 4), is in range and gets snapped onto the line plus that
                // shift.
                if(dist * dist < tangentShiftDist)
                {
                    worldPos = split.splitLine.GetClosestPoint(worldPos);
                    worldPos += (Vector3)(side ? split.rightTangentShift : split.leftTangentShift);
                }
            }

            if(side)
            {
                worldPos.x -= split.rightOffset.x;
                worldPos.y -= split.rightOffset.y;
            }
            else
            {
                worldPos.x -= split.leftOffset.x;
                worldPos.y -= split.leftOffset.y;
            }
        }

        return worldPos;
    }

    public void RemoveMeshFromData(SplittableMesh mesh)
    {
        dynamicSplitter.ReturnChildren(mesh, 0);
    }
}
