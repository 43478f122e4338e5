/*
 * Runs the augmented-reality session around the game world. It finds a real-world target, drops a
 * simulated box onto the floor or into midair there, and keeps the game's world camera linked to
 * the device camera through scaleLink. Start hands control to InitializeSequence, which waits for
 * the target finder and usable tracking, shows the tutorial and play button, and finishes in
 * OnInitializeComplete once OnPressPlay sets a target. DropBox then runs the floor or the air drop
 * coroutine, and each Update feeds the physics box's motion back into the AR target, world camera
 * rotation, shadow, wires, colliders and audio volume. Static fields carry the chosen target
 * across a scene reload: OnDestroy writes them and Start reads them back.
 */
using UnityEngine;
using UnityEngine.XR.iOS;
using System.Collections;
using System.Collections.Generic;

public class ARController : MonoBehaviour
{
    /// <summary>
    /// True only while a GameController exists and holds a controller; Start registers this
    /// instance there and OnDestroy removes it.
    /// </summary>
    public static bool IsARMode
    {
        get { return GameController.instance != null && GameController.instance.arController != null; }
    }

    public Camera WorldCamera
    {
        get { return scaleLink.worldCamera; }
    }

    public bool autoTestLookAt = true;

    /// <summary>
    /// These statics outlive this component, so a reloaded scene can restore the previous target
    /// from the stored values below. hasStoredState decides whether CheckForStoredState applies
    /// them.
    /// </summary>
    private static bool hasStoredState = false;
    private static bool storedMidair = false;

    public CameraScaleLink scaleLink;
    public ARManager manager;
    public TargetFinder targetFinder;
    /// <summary>
    /// Start replaces this with the CameraSmartBounds found in the scene.
    /// </summary>
    public CameraSmartBounds bounds;
    public ARViewportMaskManager boxManager;
    public PortalManager portalManager;
    public bool testMode = false;
    public bool testInitSequence = false;
    public GameObject testFloorPlane;
    public ARShipController shipController;

    public MeshRenderer skyPlane;
    public MeshRenderer skyboxInside;

    public Transform uiContainer;

    public tk2dTextMesh statusText;
    public GameObject tutorialObject;
    public tk2dSprite tutorialSprite;
    Color bgColor;

    public static ARController instance;

    public GameObject playButton;
    public SuperSimpleTweenSettings playButtonShowTween = new SuperSimpleTweenSettings(0.5f, GoEaseType.QuadInOut);
    public SuperSimpleTweenSettings playButtonHideTween = new SuperSimpleTweenSettings(0.25f, GoEaseType.Linear);

    // Target should persist between Minigame is self-destructed and Loaded back.
    private static Vector3 storedTargetPos;
    private static Quaternion storedTargetRot;
    private static Quaternion storedWorldCamRot;
    private static float storedWorldScale;
    private static Vector3 storedTestCamPos;
    private static Quaternion storedTestCamRot;
    /// <summary>
    /// Start copies this into the split manager's auto-align distance threshold.
    /// </summary>
    public float overrideAutoAlignDistance = 1f;
    public float minSplitScreenDist = 10f;

    const bool DISABLE_PORTRAIT = true;

    List<BackgroundLayer> backgroundLayers = new List<BackgroundLayer>();

    /// <summary>
    /// Stays true from creation until OnInitializeComplete. While it is true, UpdateAudio forces
    /// the AR world volume to zero.
    /// </summary>
    [System.NonSerialized] public bool initializing = true;
    /// <summary>
    /// OnDropComplete sets this once a drop sequence finishes.
    /// </summary>
    [System.NonSerialized] public bool boxIsSettled = false;
    Vector3 origWorldTargetPos;
    private bool isExitingGame;

    float initializationStartTime = -1;

    public float shadowAlphaScaler = 1f;
    public float shadowAlphaExponent = 1f;
    public float shadowScaleAmount = 0.5f;
    /// <summary>
    /// Mirrors the floor box camera collider's enabled state, so UpdateFloorboxSim writes the
    /// collider only when the wanted state changes.
    /// </summary>
    bool floorboxColliderEnabled = true;
    public bool airboxColliderEnabled = true;

    /// <summary>
    /// While true, Update reapplies a time scale of zero every frame, so the world stays frozen
    /// until PauseGameWorld(false) is called.
    /// </summary>
    bool gameWorldPaused = false;
    bool wasInputEnabledBeforeWorldPause;

    public float zoomSpeed = 0.5f;
    public float maxZoom = 0.3f;
    public float minZoom = 1.5f;
    public Vector2 panOffset = new Vector2();

    public Vector3 transSortAxis = new Vector3(0, 0, 1);
    public Vector3 transSortAxisInside = new Vector3(0, 0, 1);

    /// <summary>
    /// isInterrupted reflects the latest Interrupted call. wasInterrupted records that an
    /// interruption actually paused the world, so resuming restarts initialization only in that
    /// case; OnInitializeComplete clears it.
    /// </summary>
    public bool isInterrupted = false;
    bool wasInterrupted = false;
    bool interruptionPause = false;

    /// <summary>
    /// HandleError sets this and OnApplicationFocus consumes it, restarting the game when focus
    /// returns.
    /// </summary>
    bool hadError = false;

    /// <summary>
    /// hasTarget means a placement has been confirmed, by OnPressPlay or by restored state.
    /// midairTarget selects the air drop over the floor drop and decides which of UpdateFloorboxSim
    /// and UpdateAirBox does any work.
    /// </summary>
    [System.NonSerialized] public bool hasTarget = false;
    [System.NonSerialized] public bool midairTarget = false;
    /// <summary>
    /// Handle of the running drop coroutine, kept so ClearTarget can stop it before OnDropComplete
    /// fires.
    /// </summary>
    Coroutine dropCoroutine;

    /// <summary>
    /// AR-space target position at the moment the floor drop began; the floor box camera collider
    /// is placed relative to it.
    /// </summary>
    Vector3 baseFloorARtarg;
    public FloorBoxSimulation floordropBox;
    public AirdropBoxSimulation airdropBox;
    public Collider airboxCollider;

    public TransparencySortMode transpSortMode;
    public TransparencySortMode transpSortModeInside;
    public UnityEngine.Rendering.OpaqueSortMode opaqueSortMode;
    public UnityEngine.Rendering.OpaqueSortMode opaqueSortModeInside;
    /// <summary>
    /// Smooths currVol toward the volume that UpdateAudio computes each frame.
    /// </summary>
    SmoothDampSettings volumeSmoothing = new SmoothDampSettings(0.2f);
    float currVol = 0f;

    /// <summary>
    /// Start sets canPressureDrag to false, which makes UpdatePressureDrag return at once.
    /// pressureDragging is true while a hard press is moving the target.
    /// </summary>
    bool canPressureDrag = true;
    bool pressureDragging = false;

    public SuperSimpleTweenSettings popInTween = new SuperSimpleTweenSettings(2f, GoEaseType.BackOut);
    public float popInStart = 10f;

    public bool debugEnabled;

    /// <summary>
    /// Keeps a single instance. A second copy destroys its whole parent object immediately and
    /// returns, so none of the setup below runs for it. The surviving instance resets its parent's
    /// local position to zero and logs an error if the parent had moved.
    /// </summary>
    void Awake()
    {
        if (instance != null && instance != this)
        {
            Debug.Log("duplicate detected. deleting this one.");
            Object.DestroyImmediate(transform.parent.gameObject);
            return;
        }
        instance = this;

        Debug.Log("set inst");
        if (transform.parent.localPosition != Vector3.zero)
        {
            Debug.LogError("uh oh. prefab got moved again. big problem.");
            transform.parent.localPosition = Vector3.zero;
        }

        if (shipController == null)
        {
            shipController = FindObjectOfType<ARShipController>();
        }

        // Inspector values for debug and test mode are overridden here, before anything reads
        // them.
        debugEnabled = false;
        testMode = false;

        var camWorld = scaleLink.worldCamera;
        var clearColor = Color.black;
        scaleLink.arCamera.backgroundColor = clearColor;
        camWorld.backgroundColor = clearColor;

        EnableDebug(debugEnabled);

        // The layers are sorted by ascending z once, here. ScreenToClosestPlane depends on this
        // order and walks it backwards when looking out of the box.
        backgroundLayers.AddRange(FindObjectsOfType<BackgroundLayer>());
        backgroundLayers.Sort(
            (a, b) =>
            {
                return a.z.CompareTo(b.z);
            }
        );

        if (testMode)
        {
            foreach (var layer in backgroundLayers)
            {
                Debug.Log("Found BackgroundLayer " + layer.name + " z=" + layer.z, layer);
            }
        }

        // The world camera stays off until a target exists, through OnPressPlay or test
        // initialization. Both drop boxes start inactive until DropBox picks one.
        WorldCamera.enabled = false;
        airdropBox.cameraCollider.enabled = false;
        airdropBox.gameObject.SetActive(false);
        floordropBox.gameObject.SetActive(false);

        // The regular camera controller, its camera and its audio listener are switched off. Its
        // background colour is kept first, for tinting the inside skybox.
        var camController = FindObjectOfType<CameraController>();

        bgColor = camController.cam.backgroundColor;
        camController.cam.enabled = false;
        camController.enabled = false;
        var listener = camController.GetComponent<AudioListener>();
        if (listener != null)
        {
            listener.enabled = false;
        }

        UpdateSkyplaneColor();
        if (testMode)
        {
            Debug.Log("TEST MODE");
            Destroy(manager.arCamera.GetComponent<UnityARVideo>());


            scaleLink.worldCamera.clearFlags = CameraClearFlags.Depth;

            scaleLink.arCamera.clearFlags = CameraClearFlags.SolidColor;
        }
        else
        {
            // Outside test mode the AR camera starts at the origin with no rotation, and the test
            // floor plane is hidden.
            scaleLink.arCamera.transform.position = Vector3.zero;
            scaleLink.arCamera.transform.rotation = Quaternion.identity;
            testFloorPlane.SetActive(false);
        }
    }

    /// <summary>
    /// Hands the game over to AR. It registers this controller, disables input and the critter
    /// tracker, and hides the play button by zeroing its scale so ShowPlayButton can tween it in
    /// later.
    /// </summary>
    private void Start()
    {
        GameController.instance.arController = this;
        GameController.instance.enableCameraControllerOnStartup = false;
        GameController.instance.inputSystem.SetEnabled(false);
        playButton.transform.localScale = Vector3.zero;

        initializing = true;

        EnablePortrait(true);
        if (GameController.instance.critterTracker != null)
        {
            GameController.instance.critterTracker.gameObject.SetActive(false);
        }
        GameController.instance.disableCritterTracker = true;
        GameController.instance.parallaxLocker.enabled = false;

        this.bounds = FindObjectOfType<CameraSmartBounds>();
        var boundsRect = bounds.GetBoundsRect();
        // The world target sits at the bottom centre of the camera bounds, at the box's centre
        // depth. For example, bounds with centre x 0 and yMin -5 give (0, -5, CenterZ).
        scaleLink.worldTarget.position = new Vector3(boundsRect.center.x, boundsRect.yMin, this.boxManager.CenterZ);
        origWorldTargetPos = scaleLink.worldTarget.position;

        if (targetFinder.previewCube != null)
        {
            targetFinder.SetTargetRect(new Vector3(boundsRect.size.x, boundsRect.size.y, this.boxManager.boxDepth));
        }

        // Three points that share z = frontZ define the plane z = frontZ, which
        // ScreenToBoxFrontPlane uses. The field is static, so it holds the value from the latest
        // Start.
        var frontZ = this.boxManager.frontZ;
        boxFrontPlane = new Plane(
            new Vector3(1, 0, frontZ),
            new Vector3(0, 1, frontZ),
            new Vector3(0, 0, frontZ)
        );

        // Tunes the split previewer and split input for AR: a smaller preview line on the UI
        // layer, a near-zero realign threshold and the inspector's auto-align distance.
        var geo = GameController.instance.splitManager.previewer.previewLine;
        geo.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
        geo.gameObject.layer = Layers.UI_INT;
        GameController.instance.splitManager.input.splitRealignThreshold = 0.001f;
        GameController.instance.splitManager.input.autoAlignDistanceThreshold = overrideAutoAlignDistance;

        canPressureDrag = false;

        // Reparents the AR UI under the game's bottom UI anchor and centres it there.
        uiContainer.parent = GameController.instance.uiBottomAnchor.transform;
        uiContainer.localPosition = Vector3.zero;

        statusText.Alpha = 0f;
        tutorialSprite.Alpha = 0f;
        tutorialObject.gameObject.SetActive(false);

        // Must run before the sequence starts. Restoring a target sets hasTarget, so clearTarget
        // becomes false: InitializeSequence then keeps the existing tracking and drops the box
        // right away.
        CheckForStoredState();

        bool clearTarget = !hasTarget;
        StartCoroutine(InitializeSequence(clearTarget, 0f, true));
    }

    /// <summary>
    /// Static, so the longer first tutorial wait happens once per app run rather than once per
    /// scene load.
    /// </summary>
    private static bool firstStartup = true;

    /// <summary>
    /// Clears both singleton references only when they point at this instance. When leaving for
    /// level select, the stored target is discarded and the AR session is stopped. Otherwise the
    /// current target is saved for the next load.
    /// </summary>
    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
        if (GameController.instance != null && GameController.instance.arController == this)
        {
            GameController.instance.arController = null;
        }

        EnablePortrait(false);

        if (!isExitingGame)
        {
            StoreState();
        }
        else
        {
            hasStoredState = false;
            manager.StopSession();
        }
    }

    /// <summary>
    /// Only an exit to level select marks the game as exiting. Any other exit leaves the flag
    /// false, so OnDestroy stores the target.
    /// </summary>
    public void OnStartExitScene(bool toLevelSelect)
    {
        if (toLevelSelect)
        {
            isExitingGame = true;
        }

        EnablePortrait(false);
    }

    /// <summary>
    /// Saves the AR target pose, world camera rotation, scale and target type into the statics. It
    /// does so only when a target exists and the restart was not manual; otherwise the stored state
    /// is invalidated.
    /// </summary>
    void StoreState()
    {
        Debug.Log("StoreState. hasTarget=" + hasTarget);

        if (this.hasTarget && !GameController.instance.manualRestart)
        {
            hasStoredState = true;
            storedTargetPos = scaleLink.arTarget.position;
            storedTargetRot = scaleLink.arTarget.rotation;
            storedWorldCamRot = scaleLink.worldCameraContainer.rotation;
            storedWorldScale = scaleLink.scale;

            storedMidair = midairTarget;
        }
        else
        {
            hasStoredState = false;
        }
    }

    /// <summary>
    /// Reapplies a stored target before initialization. UpdateTargetType is passed true, so a
    /// midair target also repositions the air box.
    /// </summary>
    void CheckForStoredState()
    {
        Debug.Log("CheckForStoredState. hasTarget=" + hasStoredState);

        if (hasStoredState)
        {
            scaleLink.SetTarget(storedTargetPos, storedTargetRot);
            scaleLink.worldCameraContainer.rotation = storedWorldCamRot;
            scaleLink.scale = storedWorldScale;

            midairTarget = storedMidair;
            UpdateTargetType(midairTarget, true);

            hasTarget = true;
            GameController.instance.AR_refocusButton.Show();
        }
    }

    public void EnablePortrait(bool val)
    {
    }

    /// <summary>
    /// Copies the shared material before tinting it. The inside skybox gets the camera controller's
    /// background colour without altering the original material that other renderers may share.
    /// </summary>
    void UpdateSkyplaneColor()
    {
        if (skyboxInside != null)
        {
            skyboxInside.enabled = true;
            var newMat = new Material(skyboxInside.sharedMaterial);
            newMat.color = bgColor;
            skyboxInside.sharedMaterial = newMat;
        }
    }

    /// <summary>
    /// Drives startup and recovery. With a target already set, it completes and drops the box
    /// immediately. Otherwise it waits out the game pause and any delay, resets the finder and
    /// link, and shows the tutorial for a minimum time. It then loops with the play button until
    /// OnPressPlay sets hasTarget. clearTracking is passed through to the AR session start.
    /// </summary>
    IEnumerator InitializeSequence(bool clearTracking, float startDelay = 0f, bool showTutorial = true)
    {
        targetFinder.HidePlane();

        if (!testMode)
        {
            manager.StartSession(clearTracking);
        }

        if (hasTarget)
        {
            targetFinder.HidePlane();
            OnInitializeComplete();

            DropBox();
            yield break;
        }

        while (GameController.instance.isPaused)
        {
            yield return null;
        }

        if (startDelay > 0)
        {
            yield return new WaitForSecondsRealtime(startDelay);
        }

        initializationStartTime = Time.unscaledTime;

        targetFinder.Reset();
        scaleLink.Reset();

        if (showTutorial)
        {
            ShowTutorial();

            // The minimum tutorial time counts from here, so the time spent waiting for the finder
            // is subtracted. On the first run, a finder that takes 1.5 s leaves 5.5 - 1.5 = 4 s of
            // waiting. Later runs use 2 s. A finder slower than the minimum skips the delay
            // entirely.
            float tutorialStartTime = Time.realtimeSinceStartup;
            while (!TargetFinderInitialized)
            {
                yield return null;
            }

            float elapsedStartupTime = Time.realtimeSinceStartup - tutorialStartTime;

            float minimumWaitTime = 2f;
            if (firstStartup)
            {
                minimumWaitTime = 5.5f;
                firstStartup = false;
            }

            minimumWaitTime -= elapsedStartupTime;
            if (minimumWaitTime > 0f)
            {
                yield return new WaitForSecondsRealtime(minimumWaitTime);
            }
        }

        HideTutorial();

        var shownPlayButton = false;
        var hideStartTime = -1f;

        // simulation phase, 
        while (!hasTarget)
        {
            if (!shownPlayButton)
            {
                shownPlayButton = true;
                ShowPlayButton(true);
                HideTutorial();
                targetFinder.ShowPlane();
            }

            // While tracking is unusable, the play button and plane are hidden and the tutorial
            // comes back. The timer starts on the first frame of lost tracking. After more than 3
            // s of unscaled time, the whole sequence restarts with tracking cleared. If tracking
            // returns sooner, the outer loop shows the button again.
            while (!TrackingIsAvailable)
            {
                if (shownPlayButton)
                {
                    hideStartTime = Time.unscaledTime;
                    ShowPlayButton(false);
                    shownPlayButton = false;
                    ShowTutorial(true);
                    targetFinder.HidePlane();
                }

                float hideDuration = Time.unscaledTime - hideStartTime;
                if (hideDuration > 3f)
                {
                    StartCoroutine(InitializeSequence(true, 0f, true));
                    yield break;
                }

                yield return null;
            }
            yield return null;
        }

        HideStatus();
        OnInitializeComplete();
        yield break;
    }

    /// <summary>
    /// A fully visible sprite is reset to transparent, so the fade-in always plays. Running tweens
    /// are killed first, so a pending hide cannot deactivate the object afterwards. Unscaled tweens
    /// keep animating while time is stopped.
    /// </summary>
    public void ShowTutorial(bool hasError = false)
    {
        tutorialObject.SetActive(true);

        if (tutorialSprite.Alpha >= 1f)
        {
            tutorialSprite.Alpha = 0f;
        }

        Go.killAllTweensWithTarget(tutorialSprite);
        tutorialSprite.TweenAlpha(1f, 0.5f, GoEaseType.BounceOut, 0f, GoUpdateType.Unscaled);
    }

    /// <summary>
    /// Fades out over 0.3 s after a 0.2 s delay. The object is deactivated only when that fade
    /// completes.
    /// </summary>
    public void HideTutorial()
    {
        Go.killAllTweensWithTarget(tutorialSprite);
        tutorialSprite.TweenAlpha(0f, 0.3f, GoEaseType.BounceOut, 0.2f, GoUpdateType.Unscaled).setOnCompleteHandler(x =>
        {
            tutorialObject.SetActive(false);
        }
        );
    }

    /// <summary>
    /// Restores input unless a tutorial or a win is in progress. A paused world is unpaused, which
    /// restores the input state saved at pause; otherwise input is enabled directly. In test mode
    /// it also turns on the world camera and the optional look-at.
    /// </summary>
    void OnInitializeComplete()
    {
        if (!GameController.instance.tutorialRunning && !GameController.instance.winning)
        {
            if (gameWorldPaused)
            {
                PauseGameWorld(false);
            }
            else
            {
                GameController.instance.inputSystem.SetEnabled(true);
            }
        }
        initializing = false;
        wasInterrupted = false;
        Debug.Log("done initialize sequence");

        if (testMode)
        {
            WorldCamera.enabled = true;
            var lookat = scaleLink.arCamera.GetComponent<LookAtTarget>();
            if (lookat != null && autoTestLookAt)
            {
                lookat.enabled = true;
            }
        }
    }

    /// <summary>
    /// In test mode the finder counts as ready once 1 s of unscaled time has passed since
    /// InitializeSequence stamped its start.
    /// </summary>
    public bool TargetFinderInitialized
    {
        get
        {
            if (testMode)
            {
                return Time.unscaledTime - initializationStartTime > 1f;
            }

            return targetFinder.IsInitialized;
        }
    }

    /// <summary>
    /// Tracking counts as usable unless the session reports it unavailable, or limited by excessive
    /// motion or too few features. Any other limiting reason still counts as available. In test
    /// mode it is always available.
    /// </summary>
    public bool TrackingIsAvailable
    {
        get
        {
            if (testMode)
            {
                return true;
            }

            var result = true;

            if (manager.trackingState == ARTrackingState.ARTrackingStateNotAvailable)
            {
                result = false;
            }

            if (manager.trackingReason == ARTrackingStateReason.ARTrackingStateReasonExcessiveMotion
                || manager.trackingReason == ARTrackingStateReason.ARTrackingStateReasonInsufficientFeatures)
            {
                result = false;
            }

            return result;
        }
    }

    /// <summary>
    /// Re-placement by the user: pauses the world, drops the current target, then reruns
    /// initialization. That run keeps existing tracking and skips the tutorial.
    /// </summary>
    public void ResetTarget()
    {
        PauseGameWorld(true);
        ClearTarget();
        targetFinder.HidePlane();
        ShowPlayButton(false);
        GameController.instance.FadeInPauseButton();
        StartCoroutine(InitializeSequence(false, 0f, false));
    }

    /// <summary>
    /// Saves the input state on pause and restores it on unpause, so calls should alternate.
    /// Pausing twice in a row records the already-disabled input, and the later unpause then leaves
    /// input off.
    /// </summary>
    public void PauseGameWorld(bool val)
    {
        gameWorldPaused = val;
        if (val)
        {
            wasInputEnabledBeforeWorldPause = GameController.instance.inputSystem.InputEnabled;
            GameController.instance.inputSystem.SetEnabled(false);
            Time.timeScale = 0;
        }
        else
        {
            GameController.instance.inputSystem.SetEnabled(wasInputEnabledBeforeWorldPause);
            Time.timeScale = 1;
        }
    }

    /// <summary>
    /// Hides the refocus button and the world camera. Stopping the drop coroutine keeps
    /// OnDropComplete from firing for a cleared target.
    /// </summary>
    void ClearTarget()
    {
        hasTarget = false;
        GameController.instance.AR_refocusButton.Hide();
        WorldCamera.enabled = false;

        if (dropCoroutine != null)
        {
            this.StopCoroutine(dropCoroutine);
        }
    }

    /// <summary>
    /// If the level is already won and the transition card is running, only hasTarget is cleared
    /// and nothing pauses. Otherwise the target is torn down and the world pauses. On resume,
    /// initialization restarts with tracking cleared, but only if that pause happened.
    /// </summary>
    public void Interrupted(bool val)
    {
        isInterrupted = val;
        if (val)
        {
            if (GameController.instance.winning && TransitionCard.isRunning)
            {
                Debug.Log("ABORTING INTERRUPT. already won the level.");
                hasTarget = false;
                return;
            }

            ShowTutorial();
            ClearTarget();
            targetFinder.HidePlane();
            ShowPlayButton(false);
            PauseGameWorld(true);
            wasInterrupted = true;
        }
        else if (wasInterrupted)
        {
            Debug.Log("not interrupted anymore.");
            GameController.instance.FadeInPauseButton();
            StartCoroutine(InitializeSequence(true));
        }
    }

    /// <summary>
    /// Scales the button with unscaled tweens, so it animates while paused. The UI item is toggled
    /// immediately, so a hiding button cannot be pressed during its shrink.
    /// </summary>
    public void ShowPlayButton(bool val)
    {
        Go.killAllTweensWithTarget(playButton.transform);
        if (val)
        {
            playButton.transform.TweenLocalScale(1f, playButtonShowTween.duration, playButtonShowTween.easeType, GoUpdateType.Unscaled);
        }
        else
        {
            playButton.transform.TweenLocalScale(0f, playButtonHideTween.duration, playButtonHideTween.easeType, GoUpdateType.Unscaled);
        }

        playButton.GetComponent<tk2dUIItem>().enabled = val;
    }

    /// <summary>
    /// Blacks out both camera backgrounds and hides the tutorial. The restart itself waits for the
    /// app to regain focus.
    /// </summary>
    public void HandleError(string errorMessage)
    {
        hadError = true;

        var camWorld = scaleLink.worldCamera;
        var bgColor = Color.black;
        scaleLink.arCamera.backgroundColor = bgColor;
        camWorld.backgroundColor = bgColor;

        HideTutorial();
    }

    /// <summary>
    /// A restart happens only on regaining focus after HandleError. Clearing the flag makes it
    /// happen once.
    /// </summary>
    void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus)
        {
            if (hadError)
            {
                Debug.Log("Recovering from error. Restarting.");
                GameController.instance.RestartSequence();
                hadError = false;
            }
        }
    }

    public void ShowStatus(string str)
    {
        Go.killAllTweensWithTarget(statusText);
        statusText.TweenAlpha(1f, 1f, GoEaseType.BounceOut, 0f, GoUpdateType.Unscaled);
        statusText.text = str;
    }

    public void HideStatus()
    {
        Go.killAllTweensWithTarget(statusText);
        statusText.TweenAlpha(0f, 1f, GoEaseType.BounceOut, 0f, GoUpdateType.Unscaled);
    }

    /// <summary>
    /// Confirms the plane shown by the target finder as the target. It unpauses first, then sets
    /// hasTarget, which ends InitializeSequence's wait. It then links the world to the focus plane
    /// pose, takes floor or midair from the finder, and starts the drop.
    /// </summary>
    public void OnPressPlay()
    {
        PauseGameWorld(false);
        ShowPlayButton(false);
        hasTarget = true;
        GameController.instance.AR_refocusButton.Show();
        scaleLink.SetTarget(targetFinder.focusPlane.position, targetFinder.focusPlane.rotation);
        targetFinder.HidePlane();
        scaleLink.worldCamera.enabled = true;
        UpdateTargetType(targetFinder.IsMidairTarget);
        DropBox();
    }

    /// <summary>
    /// Starts game audio, then picks the drop coroutine from midairTarget. The handle is kept so
    /// ClearTarget can stop it.
    /// </summary>
    public void DropBox()
    {
        GameController.instance.AudioStartup();
        if (midairTarget)
        {
            dropCoroutine = StartCoroutine(AirdropSequence());
        }
        else
        {
            dropCoroutine = StartCoroutine(DoFloorboxDrop());
        }
    }

    /// <summary>
    /// Hides the air box and starts the floor box at the AR target, sized as the target rect
    /// divided by the world scale. Calling UpdateFloorboxSim and UpdateLink once right away aligns
    /// the world before the next frame. Polling isDropping starts after 0.3 s of scaled time, so a
    /// paused world delays completion.
    /// </summary>
    IEnumerator DoFloorboxDrop()
    {
        airdropBox.gameObject.SetActive(false);
        airdropBox.cameraCollider.enabled = false;
        floordropBox.transform.position = scaleLink.arTarget.position;
        floordropBox.transform.rotation = scaleLink.arTarget.rotation;
        baseFloorARtarg = scaleLink.arTarget.position;
        floordropBox.Drop(targetFinder.targetRect / scaleLink.scale);

        UpdateFloorboxSim();
        scaleLink.UpdateLink();

        yield return new WaitForSeconds(0.3f);
        while (floordropBox.isDropping)
        {
            yield return null;
        }

        OnDropComplete();
    }

    /// <summary>
    /// Feeds the floor box physics into the AR link each frame. The anchor's offset from the box
    /// root, divided by simScale, moves the AR target. The inverse cube rotation turns the world
    /// camera container, so the game world follows the simulated box.
    /// </summary>
    void UpdateFloorboxSim()
    {
        if (midairTarget)
            return;

        var origCubePos = floordropBox.boxAnchor.position - floordropBox.transform.position;
        scaleLink.arTarget.position = floordropBox.transform.position + origCubePos / floordropBox.simScale;
        scaleLink.worldCameraContainer.localRotation = Quaternion.Inverse(floordropBox.cube.transform.rotation);

        // The floor shadow sits below the box by the box's height. It is tilted like the cube but
        // without yaw, and converted into world units.
        var wallLocalPos = new Vector3(0, -origCubePos.y, 0);
        var wallRot = Quaternion.Euler(-floordropBox.cube.transform.localEulerAngles.SetY(0f));
        boxManager.UpdateFloorAO(wallLocalPos / floordropBox.simScale * scaleLink.scale, wallRot);

        // The shadow fades and grows with height. With scaler 1, exponent 1 and height 0.3, alpha
        // is 1 - 0.3 = 0.7 and the scale is 1 + 0.3 * 0.5 = 1.15. Heights at or beyond the scaler
        // give an alpha of 0.
        var alpha = 1f - Mathf.Clamp01(Mathf.Pow(Mathf.Abs(origCubePos.y) / shadowAlphaScaler, shadowAlphaExponent));
        boxManager.floorAO.Alpha = alpha;

        var invAlpha = 1f + (1f - alpha) * shadowScaleAmount;
        boxManager.floorAO.transform.localScale = new Vector3(invAlpha, invAlpha, invAlpha);

        // Places the camera collider where the player camera is relative to the drop's starting
        // target, scaled into simulation units (root + (camera - base) * simScale). Its body is
        // moved there with MovePosition.
        var basePos = baseFloorARtarg - scaleLink.arCamera.transform.position;
        floordropBox.cameraCollider.transform.position = floordropBox.transform.position + (-basePos) * floordropBox.simScale;
        floordropBox.cameraBody.MovePosition(floordropBox.cameraCollider.transform.position);

        // The camera collider is switched off when the player is in front of the box within the
        // 50-padded rect, or inside the box, and switched on otherwise. The cached flag means the
        // collider is written only on a change.
        bool shouldCollideWithPlayer = (
            portalManager.portalState == PortalManager.PortalState.OutsideFront
            && portalManager.IsInBoxPaddedRect(50f));

        if (this.portalManager.IsInsideBox)
        {
            shouldCollideWithPlayer = true;
        }

        if (shouldCollideWithPlayer && floorboxColliderEnabled)
        {
            floordropBox.cameraCollider.enabled = false;
            floorboxColliderEnabled = false;
        }
        else if (!shouldCollideWithPlayer && !floorboxColliderEnabled)
        {
            floordropBox.cameraCollider.enabled = true;
            floorboxColliderEnabled = true;
        }
    }

    /// <summary>
    /// Marks the box as settled and starts the ship's landing if an auto fly-in is pending. If the
    /// spaceship is already active, it returns and leaves the pending flag set.
    /// </summary>
    void OnDropComplete()
    {
        boxIsSettled = true;

        var shipController = GameController.instance.arController.shipController;
        if (shipController == null)
        {
            Debug.LogError("can't find ship controller");
            return;
        }

        if (shipController.ARneedsAutoFlyin)
        {
            if (GameController.instance.spaceship.gameObject.activeInHierarchy) return;
            
            shipController.ARneedsAutoFlyin = false;
            GameController.instance.spaceship.LandingSequence();
        }
    }

    /// <summary>
    /// Puts the air box half the target height above the AR target, converted by the world scale.
    /// The cube's rigidbody is then moved to the pose its transform already has after the box
    /// moved.
    /// </summary>
    public void SetupAirboxTarget()
    {
        airdropBox.transform.position = scaleLink.arTarget.position.AddY(targetFinder.targetRect.y * 0.5f / scaleLink.scale);
        airdropBox.transform.rotation = scaleLink.arTarget.rotation;

        airdropBox.cube.MovePosition(airdropBox.cube.transform.position);
        airdropBox.cube.MoveRotation(airdropBox.cube.transform.rotation);
    }

    /// <summary>
    /// Hides the floor box and enables the air camera collider. The camera counts as inside the
    /// drop zone when its offset from the box is under the cube's local scale on every axis. For
    /// example, a cube scaled (2,2,2) with an offset of (1, 0.5, -1.5) counts as inside. The sound
    /// plays after 0.3 s, and completion fires after a further fixed 2 s rather than waiting on the
    /// simulation.
    /// </summary>
    IEnumerator AirdropSequence()
    {
        floordropBox.gameObject.SetActive(false);
        airdropBox.cameraCollider.enabled = true;

        SetupAirboxTarget();

        var deltaPos = airdropBox.transform.position - scaleLink.arCamera.transform.position;
        var cubeScale = airdropBox.cube.transform.localScale;
        var isInsideDropZone = (
            Mathf.Abs(deltaPos.x) < cubeScale.x
            && Mathf.Abs(deltaPos.y) < cubeScale.y
            && Mathf.Abs(deltaPos.z) < cubeScale.z
        );

        airdropBox.Drop(targetFinder.targetRect / scaleLink.scale, isInsideDropZone);

        UpdateAirBox();
        scaleLink.UpdateLink();

        yield return new WaitForSeconds(0.3f);

        AudioLibrary.sfxPoint(AudioLibrary.instance.ARboxFlyIn, scaleLink.worldTarget);

        yield return new WaitForSeconds(2f);

        OnDropComplete();
    }

    /// <summary>
    /// The reverse of SetupAirboxTarget, applied each frame for midair targets only. The AR target
    /// becomes the cube position minus half the target height, and the second world camera
    /// container takes the inverse of the cube's local rotation.
    /// </summary>
    public void UpdateAirBox()
    {
        if (midairTarget)
        {
            scaleLink.arTarget.position = airdropBox.cube.transform.position.AddY(targetFinder.targetRect.y * -0.5f / scaleLink.scale);

            scaleLink.worldCameraContainer2.localRotation = Quaternion.Inverse(airdropBox.cube.transform.localRotation);

            // Same collider rule as the floor box, but it uses the unpadded box rect.
            bool shouldCollideWithPlayer = (
                portalManager.portalState == PortalManager.PortalState.OutsideFront
                && portalManager.IsInBoxRect);

            if (this.portalManager.IsInsideBox)
            {
                shouldCollideWithPlayer = true;
            }

            if (shouldCollideWithPlayer && airboxColliderEnabled)
            {
                airboxCollider.enabled = false;
                airboxColliderEnabled = false;
            }
            else if (!shouldCollideWithPlayer && !airboxColliderEnabled)
            {
                airboxCollider.enabled = true;
                airboxColliderEnabled = true;
            }

            // Each frame, the end of each wire follows its ceiling anchor in the simulation.
            SetupAirBoxWire(boxManager.leftWire, this.airdropBox.anchorOneCeiling);
            SetupAirBoxWire(boxManager.rightWire, this.airdropBox.anchorTwoCeiling);
        }
    }

    /// <summary>
    /// Maps a ceiling anchor from AR space into world space. Its position relative to the AR camera
    /// is multiplied by the world scale and applied relative to the world camera. The result
    /// becomes the wire's second point, in the wire's own local space.
    /// </summary>
    void SetupAirBoxWire(LineRenderer wire, Rigidbody ceilingAnchor)
    {
        var canvasPos = scaleLink.arCamera.transform.InverseTransformPoint(ceilingAnchor.transform.position);
        var testArPlanePos = scaleLink.worldCamera.transform.TransformPoint(canvasPos * scaleLink.scale);
        wire.SetPosition(1, wire.transform.InverseTransformPoint(testArPlanePos));
    }

    /// <summary>
    /// Editor context-menu entry that runs the air drop on its own.
    /// </summary>
    [ContextMenu("Test Airdrop Sim")]
    void TestAirdrop()
    {
        StartCoroutine(AirdropSequence());
    }

    /// <summary>
    /// Switches the visuals between the floor shadow and the two air wires. The air box is
    /// repositioned only when pressureDrag is true for a midair target, as during a drag or a state
    /// restore.
    /// </summary>
    private void UpdateTargetType(bool isMidair, bool pressureDrag = false)
    {
        if (isMidair && pressureDrag)
        {
            SetupAirboxTarget();
        }
        midairTarget = isMidair;
        this.boxManager.floorAO.gameObject.SetActive(!isMidair);
        this.boxManager.leftWire.gameObject.SetActive(isMidair);
        this.boxManager.rightWire.gameObject.SetActive(isMidair);
    }

    public void OnZoom(float delta)
    {
    }

    public void Rotate(float delta)
    {
    }

    public void Pan(Vector2 deltaPos)
    {
        panOffset += deltaPos;
    }

    /// <summary>
    /// Looking out from inside the box uses the inside sort settings for the world camera; every
    /// other case uses the normal ones.
    /// </summary>
    void Update()
    {
        if (portalManager.IsInsideBox && portalManager.IsLookingOutOfBox)
        {
            scaleLink.worldCamera.transparencySortMode = transpSortModeInside;
            scaleLink.worldCamera.transparencySortAxis = transSortAxisInside;
            scaleLink.worldCamera.opaqueSortMode = opaqueSortModeInside;
        }
        else
        {
            scaleLink.worldCamera.transparencySortMode = transpSortMode;
            scaleLink.worldCamera.transparencySortAxis = transSortAxis;
            scaleLink.worldCamera.opaqueSortMode = opaqueSortMode;
        }

        UpdatePressureDrag();
        CheckForDebugTap();

        if (gameWorldPaused)
        {
            Time.timeScale = 0f;
        }

        // Of the two box updates, only the one matching midairTarget does work, so one simulation
        // feeds the link each frame.
        UpdateFloorboxSim();
        UpdateAirBox();
        UpdateAudio();
        AutoKillFallenDudes();
    }

    /// <summary>
    /// Kills any living friendly critter that has fallen below y = -40, as a death-area death.
    /// </summary>
    void AutoKillFallenDudes()
    {
        for (int i = 0; i < ObjectRegistry.friendlyCritters.Count; i++)
        {
            var dude = ObjectRegistry.friendlyCritters[i];
            if (dude.xform.position.y < -40f && !dude.isDead)
            {
                Debug.Log("autokill fallen dude " + dude, dude); 
                dude.Die(WalkyDude.DeathType.DeathArea);
            }
        }
    }

    /// <summary>
    /// Outside the box, volume falls off with the world camera's distance from the box centre. It
    /// is full within 20 units, fades over the next 150, is cut to a fifth from behind, and never
    /// drops below 0.05. For example, 95 units away gives 1 - 75/150 = 0.5, or 0.1 from behind.
    /// Inside the box it stays 1. During initialization or without a target it is 0. The result is
    /// smoothed before it reaches the fader.
    /// </summary>
    void UpdateAudio()
    {
        float pauseScaler = 1f;

        if (!this.portalManager.IsInsideBox)
        {
            var distDiff = scaleLink.worldCamera.transform.position - this.boxManager.centerMarker.position;
            var magnitude = distDiff.magnitude;
            pauseScaler = Mathf.Max(0f, magnitude - 20f) / 150f;
            pauseScaler = 1f - Mathf.Clamp01(pauseScaler);

            if (portalManager.portalState == PortalManager.PortalState.OutsideBehind)
            {
                pauseScaler *= 0.2f;
            }
            pauseScaler = Mathf.Max(0.05f, pauseScaler);
        }

        if (this.initializing || !this.hasTarget)
        {
            pauseScaler = 0f;
        }

        currVol = volumeSmoothing.GetUnscaledValue(currVol, pauseScaler);
        TatGroupFader.Instance.ARWorldVolume = currVol;
    }

    public bool IsDragging
    {
        get { return pressureDragging; }
    }

    /// <summary>
    /// A drag begins when a single touch presses at 95% or more of its maximum pressure while a
    /// target exists and no split is active. It then continues as long as those conditions hold,
    /// even at lower pressure, moving the target to the focus plane each frame. Lifting the finger,
    /// adding one or starting a split ends it and clears the speed-up flag.
    /// </summary>
    void UpdatePressureDrag()
    {
        if (!canPressureDrag) return;
        var stillDragging = false;
        if (Input.touchCount == 1 && hasTarget && !GameController.instance.inputSystem.splitState.IsValid)
        {
            var touch = Input.GetTouch(0);
            if (touch.pressure >= touch.maximumPossiblePressure * 0.95f)
            {
                stillDragging = true;
                pressureDragging = true;
                GameController.instance.inputSystem.isPressureSpeedingUp = true;
            }

            if (pressureDragging)
            {
                stillDragging = true;
                scaleLink.SetTarget(targetFinder.focusPlane.position, targetFinder.focusPlane.rotation);
                UpdateTargetType(targetFinder.IsMidairTarget, true);
            }
        }

        if (pressureDragging && !stillDragging)
        {
            pressureDragging = false;
            GameController.instance.inputSystem.isPressureSpeedingUp = false;
        }
    }

    void PopIn()
    {
    }

    [ContextMenu("TEST POP IN")]
    void TestPopIn_()
    {
        StartCoroutine(TestPopIn());
    }

    IEnumerator TestPopIn()
    {
        yield return new WaitForSeconds(1f);
        Debug.Log("POP IN");
        PopIn();
    }

    /// <summary>
    /// Only a placed midair box reacts to taps. A ray from the AR camera, up to 1000 units long and
    /// using the given layer mask, pokes the air box at the hit point.
    /// </summary>
    public void OnTap(Vector3 screenPos)
    {
        if (!hasTarget || !midairTarget)
            return;

        var ray = scaleLink.arCamera.ScreenPointToRay(screenPos);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, 1000f, 2))
        {
            airdropBox.GetPoked(hit, ray);
        }
    }

    /// <summary>
    /// Returns the point where the world camera's ray through the screen point meets the plane z =
    /// 0.
    /// </summary>
    public Vector3 ScreenToMainPlane(Vector3 screenPos)
    {
        var ray = scaleLink.worldCamera.ScreenPointToRay(screenPos);

        float fDist = 0.0f;
        ZERO_PLANE.Raycast(ray, out fDist);
        var worldBasedOnZ = ray.GetPoint(fDist);

        return worldBasedOnZ;
    }

    /// <summary>
    /// Reused by every ScreenToClosestPlane call, which clears it first.
    /// </summary>
    List<BackgroundLayer> closestLayerList = new List<BackgroundLayer>(3);

    /// <summary>
    /// Picks the plane to project onto. Layers on the far side of the camera are dropped, and those
    /// ahead in the viewing direction are kept, nearest first: with layers at z 0, 10 and 20 and
    /// the camera at z 5 looking in, 10 then 20 remain. The first layer whose collider query
    /// accepts the hit wins. Failing that, the first layer with terrain cut by the current split
    /// wins, then the nearest remaining layer. With no layers left, the plane z = 0 is used.
    /// </summary>
    public Vector3 ScreenToClosestPlane(Vector3 screenPos)
    {
        Plane chosenPlane = ZERO_PLANE;

        var myZPos = scaleLink.worldCamera.transform.position.z;

        closestLayerList.Clear();
        var isLookingOut = portalManager.IsLookingOutOfBox;
        var loopIndex = 0;
        var loopIncrement = 1;
        if (isLookingOut)
        {
            loopIndex = backgroundLayers.Count - 1;
            loopIncrement = -1;
        }
        for (int n = 0; n < backgroundLayers.Count; n++)
        {
            BackgroundLayer layer = backgroundLayers[loopIndex];
            loopIndex += loopIncrement;
            Debug.Log("compare Z's " + myZPos + " " + layer.z + " isReverse? " + isLookingOut);
            if ((!isLookingOut && myZPos > layer.z) || (isLookingOut && myZPos < layer.z))
            {
                Debug.Log("Skip background " + layer.name, layer);
                continue;
            }

            closestLayerList.Add(layer);
        }

        var foundMatchingCollider = false;
        for (int n = 0; n < closestLayerList.Count; n++)
        {
            var layer = closestLayerList[n];
            Ray ray = scaleLink.worldCamera.ScreenPointToRay(screenPos);
            float fDist = 0.0f;

            layer.plane.Raycast(ray, out fDist);

            var worldBasedOnZ = ray.GetPoint(fDist);

            if (layer.colliderQuerySystem.QuerySplitPoint(worldBasedOnZ))
            {
                Debug.Log("DID COLLIDE WITH " + layer.name, layer);
                chosenPlane = layer.plane;
                foundMatchingCollider = true;
                break;
            }
        }

        var foundRecentlyCutWithSpline = false;

        if (!foundMatchingCollider)
        {
            SplitData split = GameController.instance.splitManager.CurrentSplit;
            for (int n = 0; n < closestLayerList.Count; n++)
            {
                var layer = closestLayerList[n];
                var terrains = layer.terrains;
                for (int k = 0; k < terrains.Count; k++)
                {
                    var terrain = terrains[k];
                    var splittable = terrain.GetComponent<SplittableMesh>();
                    if (splittable.WasCutBy(split))
                    {
                        Debug.Log("CLOSEST MOST RECENTLY CUT LAYER: " + layer.name, layer);
                        chosenPlane = layer.plane;
                        foundRecentlyCutWithSpline = true;
                        break;
                    }
                }
                if (foundRecentlyCutWithSpline)
                {
                    break;
                }
            }
        }

        if (!foundRecentlyCutWithSpline && !foundMatchingCollider && closestLayerList.Count > 0)
        {
            var firstLayer = closestLayerList[0];
            chosenPlane = firstLayer.plane;
            Debug.Log("using CLOSEST FALLBACK PLANE: " + firstLayer.name);
        }
        else
        {
            Debug.Log("Probably should abort shift");
        }

        // The final point comes from a fresh ray onto whichever plane was chosen.
        Ray ray2 = scaleLink.worldCamera.ScreenPointToRay(screenPos);
        float fDist2 = 0.0f;
        chosenPlane.Raycast(ray2, out fDist2);
        var point = ray2.GetPoint(fDist2);

        return point;
    }

    /// <summary>
    /// Projects onto the box front plane that Start set up.
    /// </summary>
    public Vector3 ScreenToBoxFrontPlane(Vector3 screenPos)
    {
        var ray = scaleLink.worldCamera.ScreenPointToRay(screenPos);

        float fDist = 0.0f;
        boxFrontPlane.Raycast(ray, out fDist);
        var worldBasedOnZ = ray.GetPoint(fDist);

        return worldBasedOnZ;
    }

    /// <summary>
    /// Three points sharing the given z define the plane at that depth, in the same way as
    /// ZERO_PLANE.
    /// </summary>
    public Vector3 ScreenToObjectPlane(float z, Vector3 screenPos)
    {
        var ray = scaleLink.worldCamera.ScreenPointToRay(screenPos);

        float fDist = 0.0f;
        var plane = new Plane(
            new Vector3(1, 0, z),
            new Vector3(0, 1, z),
            new Vector3(0, 0, z)
        );
        plane.Raycast(ray, out fDist);
        var worldBasedOnZ = ray.GetPoint(fDist);

        return worldBasedOnZ;
    }

    public float debugMoveSpeed = 1f;
    public float debugRotSpeed = 1f;
    void DebugKeyboardInput()
    {
        if (!this.testMode) return;

        var delta = Vector3.zero;

        if (Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.A))
        {
            delta += manager.arCamera.transform.right.SetY(0f) * -1f;
        }

        if (Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.D))
        {
            delta += manager.arCamera.transform.right.SetY(0f) * 1f;
        }

        if (Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.W))
        {
            delta += manager.arCamera.transform.forward * 1f;
        }

        if (Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.S))
        {
            delta += manager.arCamera.transform.forward * -1f;
        }

        if (Input.GetKey(KeyCode.Q))
        {
            delta += manager.arCamera.transform.up * -1f;
        }

        if (Input.GetKey(KeyCode.E))
        {
            delta += manager.arCamera.transform.up * 1f;
        }

        if (Input.GetKey(KeyCode.Y))
        {
            FakeDebugInterruptionQuick();
        }

        if (Input.GetKeyDown(KeyCode.R))
        {
            var lookat = scaleLink.arCamera.GetComponent<LookAtTarget>();
            lookat.enabled = !lookat.enabled;
        }

        if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Space))
        {
            if (!hasTarget)
            {
                OnPressPlay();
            }
        }

        var rotSpeed = debugRotSpeed * Time.unscaledDeltaTime;

        if (Input.GetKey(KeyCode.LeftShift))
        {
            rotSpeed *= 0.2f;
        }

        if (Input.GetMouseButtonDown(1))
        {
            lastMousePos = Input.mousePosition;
        }
        if (Input.GetMouseButton(1))
        {
            var mouseDelta = Input.mousePosition - lastMousePos;
            lastMousePos = Input.mousePosition;
            manager.arCamera.transform.Rotate(Vector3.up, mouseDelta.x * rotSpeed, Space.World);
            manager.arCamera.transform.Rotate(manager.arCamera.transform.right, -mouseDelta.y * rotSpeed, Space.World);
        }

        if (Input.GetKey(KeyCode.I))
        {
            manager.arCamera.transform.Rotate(manager.arCamera.transform.right, -rotSpeed);
        }
        if (Input.GetKey(KeyCode.K))
        {
            manager.arCamera.transform.Rotate(manager.arCamera.transform.right, rotSpeed);
        }
        if (Input.GetKey(KeyCode.J))
        {
            manager.arCamera.transform.Rotate(Vector3.up, -rotSpeed);
        }
        if (Input.GetKey(KeyCode.L))
        {
            manager.arCamera.transform.Rotate(Vector3.up, rotSpeed);
        }
        if (Input.GetKey(KeyCode.U))
        {
            manager.arCamera.transform.Rotate(manager.arCamera.transform.forward, rotSpeed);
        }
        if (Input.GetKey(KeyCode.O))
        {
            manager.arCamera.transform.Rotate(manager.arCamera.transform.forward, -rotSpeed);
        }

        delta *= debugMoveSpeed * Time.unscaledDeltaTime;

        if (Input.GetKey(KeyCode.LeftShift))
        {
            delta *= 0.2f;
        }
        else if (Input.GetKey(KeyCode.RightShift))
        {
            delta *= 3f;
        }

        manager.arCamera.transform.Translate(delta, Space.World);
    }






    public GameObject debugObject;
    public ARStatsWindow statsWindow;
    public float shiftScaleFactor = 100f;

    /// <summary>
    /// Starts a shift. It records the screen position and projects it onto the closest plane as
    /// both the start and the current world point. It returns which side of the current split's
    /// line, at that depth, the point lies on; the incoming side argument is replaced by that
    /// result.
    /// </summary>
    public bool OnStartShift(Vector3 screenPos, bool side)
    {
        shiftStartScreenPos = screenPos;
        lastScreenPos = screenPos;
        shiftStartWorldPos = ScreenToClosestPlane(screenPos);
        Debug.Log(" grab shift point at  " + shiftStartWorldPos);
        currentWorldShiftPoint = shiftStartWorldPos;

        DebugUtil.DebugDrawCircle(shiftStartWorldPos, 1f, Color.magenta, 10f);

        var currentSplit = GameController.instance.splitManager.CurrentSplit;
        var splitLine = currentSplit.GetLineAtZ(shiftStartWorldPos.z);
        side = splitLine.GetSide(shiftStartWorldPos);
        return side;
    }

    /// <summary>
    /// Moves the shift point by the screen movement since the last call. The start point is
    /// projected to screen, offset by that delta and unprojected at its own screen depth, and the
    /// world difference is added to the running point. For example, a move that maps to 0.5 world
    /// units adds 0.5. Moves of 0.0001 pixels or less return the cached point.
    /// </summary>
    public Vector3 GetShiftPoint(Vector3 screenPos)
    {
        DebugUtil.DebugDrawCircle(scaleLink.worldCamera.ScreenToWorldPoint(screenPos), 0.5f, Color.yellow, 0f);

        var delta = screenPos - lastScreenPos;
        lastScreenPos = screenPos;
        if (delta.magnitude <= 0.0001f)
        {
            return currentWorldShiftPoint;
        }

        var shiftStartScreen = scaleLink.worldCamera.WorldToScreenPoint(shiftStartWorldPos);
        var newCurrScreen = shiftStartScreen + delta;
        var newWorldPos = scaleLink.worldCamera.ScreenToWorldPoint(newCurrScreen);

        currentWorldShiftPoint += newWorldPos - shiftStartWorldPos;
        return currentWorldShiftPoint;
    }

    /// <summary>
    /// Shows or hides the debug object and the stats window together with the flag.
    /// </summary>
    public void EnableDebug(bool val)
    {
        debugEnabled = val;
        debugObject.SetActive(val);
        statsWindow.gameObject.SetActive(val);
    }

    /// <summary>
    /// Toggles the debug overlay on a touch within 70 pixels of the screen origin. This works only
    /// while time is stopped and the game is paused.
    /// </summary>
    void CheckForDebugTap()
    {
        if (Time.timeScale <= 0.0f && TouchUtil.TouchDown(0))
        {
            if (TouchUtil.TouchPosition(0).magnitude < 70f && GameController.instance.isPaused)
            {
                EnableDebug(!debugEnabled);
            }
        }
    }

    /// <summary>
    /// Context-menu interruption starting after 0.5 s and lasting 3 s.
    /// </summary>
    [ContextMenu("Fake Interruption")]
    void FakeDebugInterruption()
    {
        StartCoroutine(_FakeInterruption(0.5f, 3f));
    }

    /// <summary>
    /// Immediate 1 s interruption.
    /// </summary>
    [ContextMenu("Fake Quick Interruption")]
    void FakeDebugInterruptionQuick()
    {
        StartCoroutine(_FakeInterruption(0f, 1f));
    }

    /// <summary>
    /// Simulates an interruption using realtime waits, so it still runs while the time scale is
    /// zero. After the first wait it calls Interrupted(true), and after the second wait
    /// Interrupted(false).
    /// </summary>
    IEnumerator _FakeInterruption(float first, float second)
    {
        Debug.Log("Start Interrupt " + first + " " + second);
        yield return new WaitForSecondsRealtime(first);
        Interrupted(true);
        yield return new WaitForSecondsRealtime(second);
        Interrupted(false);
    }

    /// <summary>
    /// Three points with z = 0 define the plane z = 0, the fallback for screen projections.
    /// </summary>
    static Plane ZERO_PLANE = new Plane(
        new Vector3(1, 0, 0),
        new Vector3(0, 1, 0),
        new Vector3(0, 0, 0)
    );
    static Plane boxFrontPlane;

    /// <summary>
    /// Shift state: OnStartShift must run first to set these, and GetShiftPoint then updates
    /// lastScreenPos and currentWorldShiftPoint on each call.
    /// </summary>
    Vector3 lastMousePos;
    Vector3 shiftStartScreenPos;
    Vector3 lastScreenPos;
    Vector3 shiftStartWorldPos;
    Vector3 currentWorldShiftPoint;
}
