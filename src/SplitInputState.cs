using UnityEngine;

/// <summary>
/// The state for interpreting touch input as a request to split the level.
/// </summary>
public class SplitInputState : BaseInputSystem.InputState {
    protected SplitManager splitManager;
    public InputSystem system;
    protected BaseInputSystem.TouchData primaryTouch;
    protected Vector3 anchorPos;
    protected Vector2 anchorScreenPos;
    protected float validDistanceScaler = 1.0f;

    protected bool valid;
    protected float pressTime;
    
    public SplitInputState(InputSystem system) : base(system) {
        splitManager = system.splitManager;
        this.system = system;
    }

    public bool IsValid => valid;


    public virtual void Activate(BaseInputSystem.TouchData primaryTouch, Vector3 anchorPos) {
        system.SetState(this);

        pressTime = Time.time;
        this.primaryTouch = primaryTouch;
        this.anchorPos = anchorPos;
        anchorScreenPos = primaryTouch.currentPosition;

        primaryTouch.otherTouch.Deactivate();
        primaryTouch.otherTouch.visuals.UpdatePosition(anchorPos);
        valid = false;

        if (splitManager != null && splitManager.CurrentSplit != null) {
            if (splitManager.CurrentSplit.lineVisuals != null && !splitManager.CurrentSplit.locked) {
                // show neutral-colored line immediately
                splitManager.CurrentSplit.lineVisuals.OnNewSplitStarted();
            }
        }
    }

    public void OnQuickTap() {
        if (Globals.instance.tapAnywhereUnsplit) {
            if (splitManager != null && splitManager.CanUnsplit && system.allowUnsplits)
                PerformUnsplit();
        }
        else if (Globals.instance.tapToToggleLineLock) {
            system.ToggleLockSplitLine();
        }
        else {
            Vector3 tapPos = primaryTouch.currentWorldPosition;

            if (ARController.IsARMode) {
                tapPos =
                    GameController.instance.arController.ScreenToMainPlane(primaryTouch.currentPosition);

                var pm = GameController.instance.arController.portalManager;

                if (pm.IsInsideBox) {
                    //do nothing!
                }
                else if (pm.IsBehindBox || pm.portalState == PortalManager.PortalState.OutsideFront &&
                         !pm.IsLookingAtBoxFront) {
                    GameController.instance.arController.OnTap(primaryTouch.ScreenPosition);
                    return;
                }
                else {
                    Vector3 screenToBox =
                        GameController.instance.arController.ScreenToBoxFrontPlane(
                            primaryTouch.currentPosition);
                    if (!GameController.instance.arController.bounds.GetBoundsRect().Contains(screenToBox) &&
                        !pm.IsInsideBox) {
                        GameController.instance.arController.OnTap(primaryTouch.ScreenPosition);
                        return;
                    }
                }
            }

            system.TapOnNearbyObject(tapPos, primaryTouch.currentPosition);
        }
    }

    /// <summary>
    /// Until the drag becomes valid the anchor tracks the world point under the original screen
    /// position, so camera movement during the press does not leave the line start behind.
    /// </summary>
    public override void Update() {
        // we can actually keep going after these things are determined to be true,
        // since the only way they change back is if we move the position, which is what we want

        if (isAtSplitLimit) {
            UpdateSplitLimit();
        }

        if (primaryTouch.Released) {
            // When the first finger lifts while the second is down, the second finger becomes the
            // primary touch and the line start jumps to where the first finger lifted.
            if (primaryTouch.otherTouch.IsTouching && Globals.instance.twoTouchSplitting) {
                // switching to two-touch splitting!
                anchorPos = primaryTouch.currentWorldPosition;
                primaryTouch = primaryTouch.otherTouch;
                primaryTouch.otherTouch.visuals.UpdatePosition(anchorPos);
            }
            else {
                // completely released
                Deactivate();

                // Measured before the release branch so a barely moved finger that lifted quickly
                // can still count as a tap instead of a failed split.
                var wasStationary =
                    Vector2.Distance(primaryTouch.currentWorldPosition, anchorPos) <
                    system.minimumSplitDragDist;

                // detect if the touch is valid, upon which it would split the level
                if (valid) {
                    PerformSplit();
                }
                // if the player hasn't moved the touch and they lifted quickly, this counts as a tap
                else if (splitManager != null && Time.time - primaryTouch.downTime <=
                         splitManager.input.quickHandlePressUnsplitTime && wasStationary) {
                    OnQuickTap();
                }

                return; // don't need to update anything else!
            }
        }

        // If not drawing the split line, update the start of the line to be wherever the touch is until a split is valid
        if (!valid) {
            anchorPos = system.GetWorldPoint(anchorScreenPos);
        }

        // See if the player has dragged far enough to be considered a split (in split line mode)
        var currentPos = primaryTouch.currentWorldPosition;
        var dragDist = Vector2.Distance(currentPos, anchorPos);
        // In AR the threshold is compared in screen pixels instead of world units, overriding the
        // world-space test.
        bool dragValid = dragDist >= system.minimumSplitDragDist * validDistanceScaler;
        if (ARController.IsARMode) {
            dragValid = Vector2.Distance(primaryTouch.currentPosition, anchorScreenPos) >=
                        GameController.instance.arController.minSplitScreenDist;
        }

        // Validity is held back while the pressure speedup runs, so a speedup in progress never
        // starts a split line.
        if (dragValid && !system.isPressureSpeedingUp)
        {
            // Start split line if it's valid
            if (!valid) {
                system.ResetSpeedup();

                // Only a split the system allows becomes valid; otherwise the second finger is
                // shown at the anchor in its invalid look.
                if (system.CanStartNewSplit) {
                    valid = true;
                    OnSplitValid();
                }
                else
                {
                    // The failure sound and undo highlight fire only on the first invalid frame,
                    // while the marker still shows valid; later frames just keep it invalid.
                    if (primaryTouch.otherTouch.visuals.IsValid)
                    {
                        if (system.OnStartInvalidSplit != null)
                        {
                            system.OnStartInvalidSplit();
                        }
                        else
                        {
                            HitSplitLimit();
                        }
                    }

                    primaryTouch.otherTouch.Activate(anchorPos, true);
                    primaryTouch.otherTouch.visuals.SetIsValid(false, 1f);
                }
            }
        }
        else if (valid || !primaryTouch.otherTouch.visuals.IsValid) {
            // Show the start of the split line as invalid, since we moved back to the start or was invalid to begin with
            primaryTouch.otherTouch.visuals.SetIsValid(true, 1f);

            valid = false;
            OnSplitInvalid();
        }
        else {
            // run the speedup code if the drag became invalid in this frame (because then dragValid will be false)
            // and touch two actually is invalid
            system.RunSpeedup(pressTime, primaryTouch.index);
        }

        if (valid) {
            // Since the split line is valid, update its end position to match the player's touch

            // switch over to two-touch if we're here and touch one is considered quick enough.
            // this is here, and not up higher, because it needs to be active for the split line to actually
            // show up
            if (primaryTouch.otherTouch.Pressed) {
                // A second finger landing soon after the press reads as a pan gesture, so the
                // split is aborted instead of continuing.
                var touchTime = Time.time - pressTime;
                if (touchTime <= system.quickPanTouchTime) {
                    Abort();
                    system.panState.Activate();
                }
                else {
                    // split line is valid; switch to two-touch subsequently
                    if (Globals.instance.twoTouchSplitting) {
                        anchorPos = primaryTouch.otherTouch.currentWorldPosition;
                        primaryTouch.otherTouch.visuals.UpdatePosition(primaryTouch.otherTouch
                            .currentWorldPosition);
                    }
                }
            }


            primaryTouch.UpdateVisuals();

            // the opposite of the usual touch scale distance,
            // since we're splitting and want to make a smaller split rather than a larger one when swiping
            var dist = (system.splitTouchScaleDistance -
                        Vector2.Distance(anchorPos, primaryTouch.currentWorldPosition) +
                        system.minimumSplitDragDist) / system.splitTouchScaleDistance;
            dist = Mathf.Clamp01(dist) * primaryTouch.otherTouch.visuals.originalScale.x;
            primaryTouch.otherTouch.visuals.Scale = dist;
            PreviewSplit();
        }
        else if (primaryTouch.otherTouch.Pressed) {
            OnInvalidSecondTouch();
        }
    }

    private bool isAtSplitLimit;


    /// <summary>
    /// Highlights the undo button so the player sees that undoing frees up room for another split.
    /// </summary>
    void HitSplitLimit() {
        AudioLibrary.sfx(AudioLibrary.instance.splitFail);
        isAtSplitLimit = true;

        SplitManager splitManager = GameController.instance.splitManager;

        splitManager.input.undoButton.Highlight();
    }

    /// <summary>
    /// The highlight strength follows how far the finger has moved since it first went down.
    /// </summary>
    void UpdateSplitLimit() {
        float dragDist = (primaryTouch.currentWorldPosition - primaryTouch.downWorldPosition).magnitude;
        splitManager.input.undoButton.SetHighlightMagnitude(dragDist);
    }

    void EndSplitLimit() {
        isAtSplitLimit = false;

        splitManager.input.undoButton.StopHighlight();
    }

    private void OnHoldInvalid() { }

    public override void Abort() {
        if (splitManager != null) {
            splitManager.previewer.EndPreviewing(0.5f);
        }

        if (isAtSplitLimit) {
            EndSplitLimit();
        }
    }

    /// <summary>
    /// Called when the player tries to drag and split the line, but the state is not valid, to switch to a different state
    /// </summary>
    protected virtual void OnInvalidSecondTouch() {
        system.panState.Activate();
    }

    /// <summary>
    /// Called when the drag has become valid, indicating a split would occur upon release
    /// </summary>
    private void OnSplitValid() {
        // make the second finger appear
        primaryTouch.otherTouch.Activate(anchorPos, false);

        if (splitManager != null) {
            BeginPreview();
        }
    }

    /// <summary>
    /// Depth 15 places the point in front of the UI camera so AR previews are drawn in UI space.
    /// </summary>
    private Vector3 GetUIWorldPos(Vector3 screenPos) {
        screenPos.z = 15;
        return GameController.instance.uiCamera.ScreenToWorldPoint(screenPos);
    }

    void BeginPreview() {
        if (ARController.IsARMode) {
            splitManager.previewer.BeginPreviewing(GetUIWorldPos(primaryTouch.currentPosition),
                GetUIWorldPos(anchorScreenPos));
            return;
        }

        splitManager.previewer.BeginPreviewing(primaryTouch.currentWorldPosition, anchorPos);
    }

    void UpdatePreview() {
        if (splitManager == null) {
            return;
        }

        if (ARController.IsARMode) {
            splitManager.PreviewFold(GetUIWorldPos(anchorScreenPos), GetUIWorldPos(primaryTouch.currentPosition));
            return;
        }

        splitManager.PreviewFold(anchorPos, primaryTouch.currentWorldPosition);
    }

    private void OnSplitInvalid() {
        // hide second finger
        primaryTouch.otherTouch.Deactivate();

        if (splitManager != null) {
            splitManager.previewer.EndPreviewing(0.5f);
        }

        if (isAtSplitLimit) {
            EndSplitLimit();
        }
    }

    private void PreviewSplit() {
        UpdatePreview();
    }

    /// <summary>
    /// The end point runs opposite the eased preview direction at the drag's length, so the
    /// committed line matches the previewed orientation rather than the raw finger.
    /// </summary>
    private void PerformSplit() {
        if (splitManager == null) {
            return;
        }

        Vector2 easedDir = splitManager.previewer.GetEasedDir();

        Vector2 splitStart = anchorPos;
        //we're flipping this around, calculate the right end point to maintain the start and end are the right way regarding the window
        Vector2 splitEnd = anchorPos + -(Vector3)easedDir * (primaryTouch.currentWorldPosition - anchorPos).magnitude;

        if (ARController.IsARMode) {
            splitStart = anchorScreenPos;
            splitEnd = splitStart + -easedDir * (primaryTouch.currentPosition - anchorScreenPos).magnitude;

            splitStart = GameController.instance.arController.ScreenToMainPlane(splitStart);
            splitEnd = GameController.instance.arController.ScreenToMainPlane(splitEnd);
        }

        bool validated = true;
        // A rejecting validator skips the split, but the preview is still closed and the commit
        // positions are still recorded.
        if (system.SplitValidateFunc != null && !system.SplitValidateFunc(splitStart, splitEnd)) {
            validated = false;
        }

        if (validated) {
            if (system.SplitSnapFunc != null) {
                var snapped = system.SplitSnapFunc(new LineSegment(splitStart, splitEnd));
                splitStart = snapped.start;
                splitEnd = snapped.end;
            }

            DoSplit(splitStart, splitEnd);
        }

        splitManager.previewer.commitStartScreenPos = anchorScreenPos;
        splitManager.previewer.commitEndScreenPos = primaryTouch.currentPosition;
        
        splitManager.previewer.EndPreviewing(1, false);
    }

    /// <summary>
    /// In AR the endpoints are rebuilt from screen positions, so the snapped values passed in are
    /// replaced.
    /// </summary>
    private void DoSplit(Vector2 splitStart, Vector2 splitEnd) {
        if (ARController.IsARMode) {
            Vector2 easedDir = splitManager.previewer.GetEasedDir();

            //we're flipping this around, calculate the right end point to maintain the start and end are the right way regarding the window
            splitStart = anchorScreenPos;
            splitEnd = splitStart + -easedDir * (primaryTouch.currentPosition - anchorScreenPos).magnitude;

            Vector2 splitStartBox = GameController.instance.arController.ScreenToBoxFrontPlane(splitStart);
            Vector2 splitEndBox = GameController.instance.arController.ScreenToBoxFrontPlane(splitEnd);
            
            splitStart = GameController.instance.arController.ScreenToMainPlane(splitStart);
            splitEnd = GameController.instance.arController.ScreenToMainPlane(splitEnd);
            
            PortalManager pm = GameController.instance.arController.portalManager;
            
            if (pm.portalState == PortalManager.PortalState.OutsideBehind) {
                return;
            }

            // From outside the front, the line must touch the camera rect on the box front: an
            // endpoint inside or a crossing of any of its four edges.
            if (pm.portalState == PortalManager.PortalState.OutsideFront) {
                if (!pm.IsLookingAtBoxFront) {
                    return;
                }

                Rect camRect = GameController.instance.arController.bounds.camRect;

                Vector2 intersectResult = Vector2.zero;
                Vector2 camTopLeft = new Vector2(camRect.min.x, camRect.max.y);
                Vector2 camTopRight = new Vector2(camRect.max.x, camRect.max.y);
                Vector2 camBotLeft = new Vector2(camRect.min.x, camRect.min.y);
                Vector2 camBotRight = new Vector2(camRect.max.x, camRect.min.y);

                if (!(camRect.Contains(splitStartBox) || camRect.Contains(splitEndBox) || Util.IntersectLineSegmentsV2(splitStartBox, splitEndBox, camTopLeft, camTopRight, ref intersectResult) || Util.IntersectLineSegmentsV2(splitStartBox, splitEndBox, camTopRight, camBotRight, ref intersectResult) || Util.IntersectLineSegmentsV2(splitStartBox, splitEndBox, camBotRight, camBotLeft, ref intersectResult) || Util.IntersectLineSegmentsV2(splitStartBox, splitEndBox, camBotLeft, camTopLeft, ref intersectResult))) {
                    return;
                }
            }
        }


        splitManager.Split(splitStart, splitEnd, true);
    }

    private void PerformUnsplit() {
        splitManager.Unsplit(1f, true);
        splitManager.input.undoButton.OnTapAnywhere();
    }


    /// <summary>
    /// Clearing the state first means no further Update runs on this state after release.
    /// </summary>
    private void Deactivate() {
        if (isAtSplitLimit) {
            EndSplitLimit();
        }

        system.SetState(null);

        touchOne.visuals.Deactivate();
        touchTwo.visuals.Deactivate();
        system.ResetSpeedup();

        if (splitManager != null && splitManager.CurrentSplit != null) {
            if (!valid && splitManager.CurrentSplit.lineVisuals != null && !splitManager.CurrentSplit.locked) {
                // the line didn't work out so tell it to go away
                splitManager.CurrentSplit.lineVisuals.OnNewSplitCancelled();
            }
        }
    }
}
