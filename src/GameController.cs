/*
 * Runs one level scene, or the title screen, from load to exit. Static methods write the chosen
 * level into the shared static levelConfig and load its scene, and the instance in that scene then
 * reads levelConfig to decide how the intro, retry and exit behave. Awake publishes the instance
 * and sets up AR, pools and the pause button. Start either takes the title path or, for a level,
 * fills in any missing config from the active scene name and starts the intro coroutine, which
 * locks input, waits for transitions, pans and finally calls LevelStart once. Critters report
 * arrivals and deaths through CritterWentHome and CritterDied, which start the win or lose
 * coroutines that disable the UI, play camera and ship sequences, and pick an exit route.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;


public class GameController : MonoBehaviour
{
	/// <summary>
	/// Describes the level chosen for the next scene load. It is kept in a static field so it
	/// survives the scene change between the Play call that fills it and the Start that reads it.
	/// </summary>
	public struct LevelConfig {
		public string sceneName;
		public string levelID;
		public LevelData levelData;
		public bool hasCompletedBefore;
		public bool isRetry;
        public PlanetData planet;
	}

	/// <summary>
	/// RestartLevel changes only isRetry before reloading, so every other field keeps the values of
	/// the level being retried.
	/// </summary>
	public static LevelConfig levelConfig;

	/// <summary>
	/// Read at the end of StartSequence to decide whether the camera controller is turned on. It is
	/// NonSerialized, so it starts as true on each load and must be set from code before the intro
	/// finishes.
	/// </summary>
	[NonSerialized]
	public bool enableCameraControllerOnStartup = true;

	/// <summary>
	/// When false, StartSequence leaves the main input, the split input and the pause button off.
	/// </summary>
	[NonSerialized]
	public bool enableInputOnStartup = true;

	public AudioClip lastTrack;
	/// <summary>
	/// Set from the registered friendly critters in Start. CritterWentHome wins the level once
	/// numCrittersHome reaches it.
	/// </summary>
	public int numCritters;
	public int numCrittersDead;
	public int numCrittersHome;
	public LevelSettings levelSettings;

	public float shiftTutorialThreshold = 0.1f;

    public tk2dTextMesh levelTitle;
	public Transform uiCenterAnchor;
    public Transform uiBottomAnchor;
	public CameraController cameraController;
	public InputSystem inputSystem;
	public ColliderQuerySystem colliderQuerySystem;
    public ColliderQuerySystem boundsQuerySystem;
    public WindManager windManager;
	public bool isTitle;

	[NonSerialized]
	public bool pauseButtonActive = true;

    /// <summary>
    /// While this is true, StartSequence skips its one-second delay and holds LevelStart back.
    /// </summary>
    public bool tutorialRunning;
    public bool introSequenceRunning;
    public bool keepInputLocked;
    public PanStart panStart;
	public CameraStart camStart;

	/// <summary>
	/// Camera position saved in Start before the camera jumps to panStart. StartSequence uses it as
	/// the pan tween's destination.
	/// </summary>
	private Vector3 camOrigPos;
	public TweenSettings panStartTween;
	public tk2dUIItem hintButton;

	[NonSerialized]
	public CritterExitArea exitArea;
	
	[NonSerialized]
	public Spaceship spaceship;

	[NonSerialized]
	public CritterTracker critterTracker;
	[NonSerialized]
	public bool disableCritterTracker;

	public ParallaxLocker parallaxLocker;
	public CameraButton cameraButton;
    public ARRefocusButton AR_refocusButton;
    public LightingSetup lightSettings;
    public ARController arController;

    public bool forceARmode;

    private bool startedAudio;

	public SuperSimpleTweenSettings titleAlphaTween;

	/// <summary>
	/// Set in Awake, so it points at the controller of the most recently loaded level.
	/// </summary>
	public static GameController instance;

    public Camera uiCamera;
	public Camera gameCamera;
    public DrunkMovement cameraDrunkMovement;
	public tk2dCamera gameCamera2D;
    
    public FollowTarget gameCameraFollower;


	public SplitManager splitManager;

	public ObjectPool bulletPool;
	public ObjectPool explosionPool;

    [NonSerialized]
    public bool winning;
	/// <summary>
	/// Set by WinSequence. OnDestroy forces a profile save only when this is true.
	/// </summary>
	private bool saveProfileOnExit;

    /// <summary>
    /// When set, WinSequence runs this coroutine instead of the default camera, unsplit and takeoff
    /// steps, and does not call FadeoutWinSequence itself.
    /// </summary>
    public Func<IEnumerator> alternateWinSequence;

    /// <summary>
    /// Guards FadeoutWinSequence so its win sound, audio fade and exit route run at most once.
    /// </summary>
    private bool _winFadingOut;

    [NonSerialized]
	public bool disableDeathSequence;
	[NonSerialized]
	public bool losing;
    [NonSerialized]
	public bool manualRestart;

    /// <summary>
    /// Makes LevelStart act only on its first call, whichever sequence reaches it first.
    /// </summary>
    private bool _levelStarted;

	public GameObject pausePrefab;
	GameObject pauseObject;

	public GameObject pauseButton;

	[NonSerialized]
	public bool isPaused;
	/// <summary>
	/// Saved when pausing so that unpausing restores the previous input state instead of forcing
	/// input on.
	/// </summary>
	bool wasInputEnabledOnPause;
	bool wasUndoButtonEnabledOnPause;

	public List<GameObject> customUIdisableList;

    /// <summary>
    /// Copies the scene name and ID into levelConfig, looks up the level data and planet by ID,
    /// reads completion from the saved game, and clears isRetry. Each Play method calls this before
    /// loading, so a fresh load never counts as a retry.
    /// </summary>
    private static void SetConfigData(LevelData data) {
        if (data == null) {
            Debug.LogWarning("Null level config data. Might need to rebuild the level select data.");
        }

        levelConfig.sceneName = data.sceneName;
		levelConfig.levelID = data.levelID;
		// Start's fallback for an unmatched scene overwrites this afterwards with its own
		// placeholder data.
		levelConfig.levelData = Globals.instance.GetLevelDataByID( data.levelID );

        levelConfig.hasCompletedBefore = GameModel.instance.HasCompletedLevel(data.levelID);

		levelConfig.isRetry = false;

        levelConfig.planet = Globals.instance.GetPlanetByID(data.planetID);
    }

    public static void PlayLevel(LevelData data)
    {
        SetConfigData(data);

        SceneManager.LoadScene(data.sceneName);
    }

    public static void PlayLevelAdditive(LevelData data)
    {
        SetConfigData(data);

        SceneManager.LoadScene(data.sceneName, LoadSceneMode.Additive);
    }

    /// <summary>
    /// Loads in the background with activation held back. The new scene replaces the current one
    /// only once the caller sets allowSceneActivation to true on the returned operation.
    /// </summary>
    public static AsyncOperation PlayLevelASync(LevelData data) {

        SetConfigData(data);

        AsyncOperation ret = SceneManager.LoadSceneAsync(data.sceneName, LoadSceneMode.Single);
        ret.allowSceneActivation = false;

        return ret;
    }

    /// <summary>
    /// Reloads the active scene by build index without calling SetConfigData. Because isRetry stays
    /// true, Start skips the pan and the ship plays its restart sequence.
    /// </summary>
    public static void RestartLevel() {
		levelConfig.isRetry = true;
        SceneManager.LoadScene( SceneManager.GetActiveScene().buildIndex );
	}

	public bool IsRetry {
		get {
			return levelConfig.isRetry;
		}
	}

	public PlanetData CurrentPlanet {
		get {
			return levelConfig.planet;
		}
	}

	/// <summary>
	/// When an AR controller is present, its world camera takes the place of the assigned game
	/// camera.
	/// </summary>
	public Camera GameCamera {
		get {
            if (arController != null)
            {
                return arController.WorldCamera;
            } else {
                return gameCamera;
            }
		}
	}


	void Awake()
    {
		instance = this;

        // initialize ar mode if applicable
        if (GameModel.instance.ARMode || forceARmode) {
            // The AR system prefab is created only when no ARController exists yet. If the field
            // was not assigned, it is then filled by searching the scene.
            if (ARController.instance == null) {

                Instantiate(Globals.instance.ARSystemPrefab);

                if (arController == null) {
                    arController = FindObjectOfType<ARController>();
                }
            }
        }

        TransitionCard.nextPanCamera = gameCamera;

        AudioLibrary.EnsureTatSetup();

        if (hintButton != null)
		{
			hintButton.gameObject.SetActive(false);
		}

        ArrayConversionUtil.InitCache();

        GlobalPools.InitMeshBuilders();

        GlobalPools.ClearPools();

		// A zero duration sets the pause button's scale to zero at once instead of tweening it.
		// StartSequence fades the button back in once input returns.
		FadeOutPauseButton(0f);

        // Sets applicationPauseHack to four seconds after the current Time.time.
        ApplicationPauseHack();
    }
    void Start()
    {
		SetupCustomDebugUtils();
        
        if (!isTitle)
        {
            // Cleared in StartSequence once the transition, pan and delay are over.
            introSequenceRunning = true;

            if (spaceship != null) {
				spaceship.LevelLoaded(IsRetry);
            }

            if (camStart != null) {
				gameCamera.transform.position = camStart.GetPosition(gameCamera.gameObject);
			}

            // On a first play with a pan start, the camera jumps to the pan start point but keeps
            // its own Z, and StartSequence later tweens it back. This runs after camStart, so when
            // both are set camOrigPos is the camStart position.
            if (panStart != null && !IsRetry) {
				camOrigPos = gameCamera.transform.position;
				gameCamera.transform.position = panStart.transform.position.SetZ(camOrigPos.z);
			}
        }

        if (GameModel.instance.BatterySaver)
        {
            Application.targetFrameRate = 30;
        }
        else
        {
            Application.targetFrameRate = 60;
        }

		// AR: hack, this isn't exactly correct. buuut. we need an instance of this somewhere. this should work for now.
		MouseCursorUtil.EnsureInstance();

		if (isTitle) {
			TitleStart();
		} else {
			

            // A snapshot taken when Start runs. Critters registered after this point do not raise
            // the win total.
            numCritters = ObjectRegistry.friendlyCritters.Count;

            // fallback: set up the data in case it isn't set
            string activeScene = SceneManager.GetActiveScene().name;
            // If the scene was loaded without a Play call, levelConfig still names another scene.
            // The level is then looked up by the active scene name, and if nothing matches, a
            // placeholder with ID "0" and index 0 is built for that scene.
            if (levelConfig.sceneName != activeScene) {
				LevelData guessedLevelData = Globals.instance.GetLevelDataBySceneName(activeScene);
				if (guessedLevelData != null) {
					SetConfigData(guessedLevelData);
				} else {
					LevelData data = new LevelData();
					data.index = 0;
					data.levelID = "0";
					data.displayName = "0";
					data.sceneName = activeScene;
					SetConfigData(data);
					levelConfig.levelData = data;
					levelConfig.sceneName = activeScene;
				}
			}

			StartCoroutine(StartSequence());

            if (arController == null)
            {
                // have to do this here since ARController comes after this
                AudioStartup();
            }

            if (levelSettings == null)
            {
                levelSettings = FindObjectOfType<LevelSettings>();
            }

            if (Analytics.gua != null && !isTitle && levelConfig.levelData != null)
            {
                Analytics.changeScreen(SceneManager.GetActiveScene().name);
                AnalyticsTracker.StartLevel(levelConfig.levelData, levelConfig.hasCompletedBefore);
            }
        }
    }

	/// <summary>
	/// The title screen locks split input and camera control, starts audio at once, and starts the
	/// critters after three frames instead of running the intro.
	/// </summary>
	private void TitleStart() {

        splitManager.input.enabled = false;
		cameraController.enabled = false;

        AudioStartup();

        StartCoroutine(TitleStartSequence());
    }

    /// <summary>
    /// Only the first call starts the scene audio, so the calls from Start and TitleStart cannot
    /// start it twice. If no SceneAudio instance exists, nothing happens.
    /// </summary>
    public void AudioStartup() {

        if (startedAudio) {
            return;
        }

        startedAudio = true;

        if (SceneAudio.instance != null) {
			SceneAudio.instance.Startup();
		}
    }

	private void AudioFadeOut(bool fadeMusic) {
		SceneAudio.instance.FadeOut(fadeMusic);
	}
	
	/// <summary>
	/// Intro coroutine. It locks all input, waits until the transition card is ready, starts the
	/// ship's start or restart sequence, waits for the card to finish, pans on first plays, then
	/// re-enables input and waits for the tutorial and AR setup before calling LevelStart.
	/// </summary>
	IEnumerator StartSequence()
	{
		splitManager.input.enabled = false;
		cameraController.enabled = false;
		inputSystem.SetEnabled(false);

        if (TransitionCard.isRunning) {

            // Waits only while a transition is running. A direct scene load goes straight on.
            while (TransitionCard.transitionStartReady == false) {
                yield return null;
            }
        }

        if (spaceship != null)
        {
            if (IsRetry == false)
            {
                spaceship.LevelStartSequence();
            }
            else
            {
                spaceship.LevelRestartSequence();
            }
        }

        // A true result adds a half-second pause before waiting on the transition.
        if (RecordingUtil.OnLevelStart()) {
            yield return new WaitForSeconds( 0.5f );
        }

        if (TransitionCard.isRunning) {
            while (TransitionCard.isRunning) {
                yield return null;
            }
        }
        

        // For example, a panStart.delay of 1.5 waits 1.5 s, then the whole pan coroutine finishes
        // before input comes back.
        if (panStart != null && !IsRetry) {

			yield return new WaitForSeconds( panStart.delay );

            yield return StartCoroutine( panStart.PanTween( camOrigPos, gameCamera ) );
		}

        if (enableInputOnStartup) {
            // In AR with no target found yet, the main input stays off, but split input and the
            // pause button still come back.
            if (arController != null && !arController.hasTarget)
            {
                // don't enable input
            }
            else
            {
                inputSystem.SetEnabled(true);
            }

            splitManager.input.enabled = true;

            FadeInPauseButton(0.5f);
        }

        cameraController.enabled = enableCameraControllerOnStartup;
		
		
        if (panStart == null || IsRetry) { // delay already waited above if panstart, don't wait twice
			// A first play with no pan and no tutorial therefore waits 1 s here. Retries and
			// tutorial runs do not wait.
			if (tutorialRunning == false && !this.IsRetry) {
				yield return new WaitForSeconds( 1.0f );
			}
		}

        // unlock input
        introSequenceRunning = false;

        // In AR, the pause button is shown early, and LevelStart is held until the AR controller
        // has finished initializing and its box has settled.
        if (arController != null) {
            FadeInPauseButton();
            while (arController.initializing == true || arController.boxIsSettled == false) {
                yield return null;
            }
        }

        // introSequenceRunning is already false at this point, but the critters do not start until
        // the tutorial ends.
        while ( tutorialRunning == true ) {
            yield return null;
        }
        
        FadeInPauseButton();

        LevelStart();
    }

	IEnumerator TitleStartSequence()
	{
        yield return null;
        yield return null;
        yield return null;
		LevelStart();
    }

	public bool HasLevelStarted {
		get {
			return _levelStarted;
		}
	}

	/// <summary>
	/// Critters still in their level-start state get that state's OnLevelStart; every other critter
	/// gets BeginLevel instead.
	/// </summary>
	private void LevelStart() {

		if( _levelStarted ) return;
		_levelStarted = true;

        foreach (WalkyDude critter in ObjectRegistry.allCritters )
        {
            if (critter.currentState == critter.levelStartState) {
                critter.levelStartState.OnLevelStart();
            }
            else {
				critter.BeginLevel();
            }
        }
    }
	
	/// <summary>
	/// Restores timeScale to 1, because a pause or slowdown would otherwise carry over into the
	/// next scene, which shares that global. It also clears the static mesh lists and the object
	/// registry, which outlive the scene.
	/// </summary>
	void OnDestroy()
	{
		Time.timeScale = 1.0f;
		
		ResetStaticWorldState();

        RecordingUtil.OnLevelExit();
        
        if (saveProfileOnExit) {
            GameModel.instance.ForceSave();
        }
	}

    void Update () {

		if (isTitle) return;
	}

	void ResetStaticWorldState() {
		SplittableMesh.dynamicMeshList.Clear();
		SplittableMesh.meshList.Clear();

        ObjectRegistry.Cleanup();
	}

	/// <summary>
	/// Counts arrivals. For example, with numCritters at 3, the third arrival starts WinSequence.
	/// </summary>
	public void CritterWentHome(WalkyDude dude, CritterExitArea exitArea) {

		numCrittersHome++;

        if (numCrittersHome >= numCritters) {
			WinLevel();
		}
	}

	public void WinLevel() {
        StartCoroutine(WinSequence());
    }

	/// <summary>
	/// Shared by the win and lose paths. It turns off input, fades and disables the hint button,
	/// marks the camera as panning, and notifies the split input before disabling it and the camera
	/// controller.
	/// </summary>
	void LevelEndDisableUI() {

        inputSystem.SetEnabled(false);

        if (hintButton != null) {
			hintButton.gameObject.FadeOutSprites(0.5f, GoEaseType.ExpoOut, true, true, true);
			hintButton.enabled = false;
		}
		cameraController.isPanning = true;

		splitManager.input.OnWinLoseLevel();

		splitManager.input.enabled = false;
		cameraController.enabled = false;
	}
	
	/// <summary>
	/// Records completion and marks the profile for saving before any animation. If the scene is
	/// destroyed during the sequence, OnDestroy still saves the win.
	/// </summary>
	IEnumerator WinSequence()
	{
        GameModel.instance.CompleteLevel(levelConfig.levelID);
		saveProfileOnExit = true;

        AnalyticsTracker.OnWinLevel();

        FadeOutPauseButton();

        winning = true;
        LevelEndDisableUI();

        if (alternateWinSequence != null) {
            yield return StartCoroutine(alternateWinSequence());
            yield break;
        }

        WorldObject cameraWorldObj = gameCamera.GetComponent<WorldObject>();
        cameraWorldObj.enabled = false;
        cameraWorldObj.radius = 0.01f;
        cameraWorldObj.skipOnManualShift = false;

		yield return new WaitForSeconds (0.5f);

        AbstractGoTween camTween = null;
		// Without AR, the camera moves over one second to the ship's first takeoff point, offset
		// from the ship's unsplit position, and zooms to the minimum field of view. In AR,
		// camTween stays null, so the wait below ends at once.
		if (arController == null) {
			camTween = cameraController.Goto(spaceship.splittableMesh.unsplitPosition + spaceship.takeoffPointOne.localPosition, 1.0f);
			Go.to(cameraController.cam, 1.0f, Go.GetConfig.floatProp("fieldOfView", cameraController.minFoV));
		}

        yield return StartCoroutine(splitManager.UnsplitAllSequence(2.0f));

        // Waits for the camera move only if it is still running when the two-second unsplit
        // finishes.
        while (camTween != null && camTween.state == GoTweenState.Running) {
			yield return null;
		}

		cameraDrunkMovement.begin(1.0f, 1.0f);

		yield return StartCoroutine( spaceship.TakeoffSequence() );

		yield return StartCoroutine(FadeoutWinSequence());
    }

	/// <summary>
	/// Colliders are turned off at once so the button cannot be pressed while it shrinks. Tweens on
	/// its transform are killed so a fade-in still running cannot undo this. The camera and AR
	/// refocus buttons are hidden as well.
	/// </summary>
	public void FadeOutPauseButton(float duration=0.5f) {
		if (pauseButton == null) {
			return;
		}

		pauseButtonActive = false;

		foreach (Collider2D col in pauseButton.GetComponentsInChildren<Collider2D>()) {
			col.enabled = false;
		}

		Go.killAllTweensWithTarget(pauseButton.transform);

        if (duration <= 0f) {
            pauseButton.transform.localScale = Vector3.zero;
        } else {
            pauseButton.transform.TweenLocalScale(0.0f, duration, GoEaseType.SineIn);
		}

		cameraButton.Hide();
        AR_refocusButton.Hide();
    }

	/// <summary>
	/// The scale tween ignores timeScale, so it still plays while the game is paused at timeScale
	/// 0. Unlike the fade-out, this does not show the camera or AR refocus buttons again.
	/// </summary>
	public void FadeInPauseButton(float duration=0.5f) {
		if (pauseButton == null) {
			return;
		}

		pauseButtonActive = true;

		Go.killAllTweensWithTarget(pauseButton.transform);
		
		pauseButton.transform.TweenLocalScale(1f, duration, GoEaseType.BackOut, GoUpdateType.TimeScaleIndependentUpdate);
		foreach (Collider2D col in pauseButton.GetComponentsInChildren<Collider2D>()) {
			col.enabled = true;
		}
	}
	
	/// <summary>
	/// Plays the win sound and fades the audio, keeping the music when the game will auto-advance.
	/// It then restores normal time, reports the win and the exit, and picks the exit route.
	/// </summary>
	public IEnumerator FadeoutWinSequence() {

        if (_winFadingOut) {
            yield break;
        }
        _winFadingOut = true;
		
		AudioLibrary.sfx( AudioLibrary.instance.levelWin, -1 );
		AudioFadeOut(!WillAutoAdvance);

		Time.timeScale = 1.0f;

		RecordingUtil.OnLevelWin();
        AnalyticsTracker.OnExitLevel();

        WinLevelExit();
	}


    /// <summary>
    /// Auto-advance needs every one of these: no global exit-to-level-select setting, known level
    /// data, not a bonus level unless forceARmode is set, exactly one link, and that link resolving
    /// to a level on the same planet. If all hold, forceAutoAdvance returns true; otherwise the
    /// game advances only when the next level is not completed yet.
    /// </summary>
    public bool WillAutoAdvance {
        get {
            if (Globals.instance.alwaysExitToLevelSelect) {
                return false;
            }

            if (levelConfig.levelData == null) {
                return false;
            }

            if (levelConfig.levelData.type == LevelData.LevelType.Bonus && forceARmode == false) {
                return false;
            }

            int numLinks = levelConfig.levelData.links.Length;

            if (numLinks != 1) {
                return false;
            }

            
            LevelData linkData = Globals.instance.GetLevelDataByID(levelConfig.levelData.links[0]);

            if (linkData != null) {

                if (linkData.planetID != levelConfig.planet.id) {
                    // don't auto advance to diff planet, can't scroll the level select
                    Debug.Log("next planet is diff");
                    return false;
                }

            } else {
                // A link that names no level data has nothing to advance to.
                return false;
            }
            

            if (Globals.instance.forceAutoAdvance) {
                return true;
            }

            if (GameModel.instance.HasCompletedLevel( NextLevelID )) {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Returns the first link of the current level, or null when there is no level data or no
    /// links.
    /// </summary>
    private string NextLevelID {
        get {
            if (levelConfig.levelData == null || levelConfig.levelData.links.Length <= 0) {
                return null;
            }

            return levelConfig.levelData.links[0];
        }
    }

    /// <summary>
    /// Order of precedence: the last level shows the ending, then auto-advance, then level select
    /// for replays, and otherwise the progression screen. hasCompletedBefore was read at load, so
    /// it reflects the state before this win.
    /// </summary>
    void WinLevelExit() {

		bool isEnd = levelConfig.levelID == Globals.instance.GetLastLevelID();

        if (isEnd) {
			WinLevelExit_ShowEnding();
			return;
		}

		bool willAutoAdvance = WillAutoAdvance;
        
        if (willAutoAdvance) {
			WinLevelExit_AutoAdvance();
			return;
		}

		if (levelConfig.hasCompletedBefore) {
			WinLevelExit_ExitToLevelSelect();
		} else {
			WinLevelExit_ShowProgression();
        }
	}

	private void WinLevelExit_ShowEnding() {
		OnStartExitScene(true);

		TransitionCard.ExitLevel( null, gameCamera, delegate {

			LevelSelectController.LoadAndShowEnding(true);
        } );
	}

	/// <summary>
	/// Unlike the other exits, this does not call OnStartExitScene. Its callback sets
	/// Spaceship.flyOffAnyways and loads the next level through PlayLevel, which clears isRetry.
	/// </summary>
	private void WinLevelExit_AutoAdvance() {
        TransitionCard.LevelToLevel(levelConfig.levelData, gameCamera, delegate {

			Spaceship.flyOffAnyways = true;
            PlayLevel(Globals.instance.GetLevelDataByID(NextLevelID));

        } );
    }

	private void WinLevelExit_ExitToLevelSelect() {
		OnStartExitScene(true);

        TransitionCard.ExitLevel( levelConfig.levelData, gameCamera, delegate {

			LevelSelectController.LoadForExitLevel( levelConfig.levelID, false );
			
		} );
	}
	
	private void WinLevelExit_ShowProgression() {
		
		OnStartExitScene(true);

		TransitionCard.ExitLevel( levelConfig.levelData, gameCamera, delegate {
			LevelSelectController.LoadForLevelProgression( levelConfig.levelID, false );
		});
    }

	/// <summary>
	/// Only the first death starts LoseSequence; later deaths while losing are ignored. Deaths on
	/// the title screen, or while disableDeathSequence is set, are ignored too.
	/// </summary>
	public void CritterDied(WalkyDude dude) {
		if (isTitle) return;
        if (disableDeathSequence) return;

		if (!losing) {
            losing = true;
            StartCoroutine(LoseSequence(dude));
        }
    }
    
    /// <summary>
    /// Freezes the camera and moves it to the dead critter over half a second, waits two seconds,
    /// then starts the restart transition.
    /// </summary>
    IEnumerator LoseSequence(WalkyDude dude)
    {
		LevelEndDisableUI();
		cameraController.FreezeAndGoto(dude.transform.position, 0.5f);
		
		yield return new WaitForSeconds (2.0f);

		RecordingUtil.OnLevelFail();
        
        RestartSequence();
    }

	void OnStartExitScene(bool toLevelSelect) {
		if (arController != null) {
			arController.OnStartExitScene(toLevelSelect);
		}
	}

	/// <summary>
	/// Fades the audio but keeps the music, tells AR this exit does not lead to level select, and
	/// reloads through RestartLevel when the transition finishes, so the next load is a retry.
	/// </summary>
	public void RestartSequence() {
		AudioFadeOut(false);
		OnStartExitScene(false);
        TransitionCard.RestartLevel(levelConfig.levelData, gameCamera, delegate {
            RestartLevel();

        } );
    }

    /// <summary>
    /// The callback runs when the transition finishes. The mothership path uses the basic
    /// transition, which takes no level data.
    /// </summary>
    public void ExitLevel(Action callback, bool sendExitAnalytics=true, bool isMothership=false)
    {
        if (sendExitAnalytics) {
            AnalyticsTracker.OnExitLevel();
        }

		OnStartExitScene(true);
		AudioFadeOut(true);

		if (isMothership) {
			TransitionCard.Basic(callback);
		} else {
			TransitionCard.ExitLevel( levelConfig.levelData, gameCamera, callback);
		}

    }

    // The ship bridge's back button: back to the map at the mothership.
    public void OnClickExitToMothership() {
        ExitLevel(LevelSelectController.LoadToMothership, false, true);
    }

    /// <summary>
    /// Returns early when the game is already in the requested state, so a repeated pause cannot
    /// overwrite the saved input flags. Any slowdown is killed before timeScale is set to 0 or 1.
    /// The pause screen is created once under the center anchor and reused; unpausing asks it to
    /// close rather than deactivating it.
    /// </summary>
    public void SetPaused(bool val)
	{
		if (isPaused == val)
		{
			return;
		}
		isPaused = val;
		SlowdownUtil.Kill();
		Time.timeScale = (this.isPaused ? 0f : 1f);
		if (isPaused)
		{
			if (pauseObject == null)
			{
				pauseObject = UnityEngine.Object.Instantiate<GameObject>(pausePrefab, Vector3.zero, Quaternion.identity);
				pauseObject.transform.parent = uiCenterAnchor;
				pauseObject.transform.localPosition = Vector3.zero;
			}
			pauseObject.SetActive(isPaused);
		}
		else if (pauseObject != null)
		{
			PauseScreen pauseScreen = pauseObject.GetComponent<PauseScreen>();
			if (pauseScreen != null)
			{
				pauseScreen.Close();
			}
		}

        // input
        if (isPaused){
			wasInputEnabledOnPause = inputSystem.inputEnabled;
			wasUndoButtonEnabledOnPause = splitManager.input.undoButton.Disabled; // isn't disable, it's NOT enabled.
            
			inputSystem.SetEnabled(false);
            splitManager.input.undoButton.Disabled = true;
        } else {
            inputSystem.SetEnabled(wasInputEnabledOnPause);
            splitManager.input.undoButton.Disabled = wasUndoButtonEnabledOnPause;
        }
	}

    /// <summary>
    /// Holds a Time.time deadline four seconds after ApplicationPauseHack runs, and stays -1 until
    /// the first call.
    /// </summary>
    public static float applicationPauseHack = -1f;

    public void OnPressIgnoreEvent() {
        inputSystem.preventClick = true;
    }
    
    public void OnPressPause() {
        inputSystem.preventClick = true;
    }

    /// <summary>
    /// Like the other pause-button handlers, this sets preventClick on the input system before
    /// toggling the pause.
    /// </summary>
    public void OnClickPause() {
        inputSystem.preventClick = true;
        SetPaused(!isPaused);
    }

    public static void ApplicationPauseHack() {
        applicationPauseHack = Time.time + 4f;
    }
    
    void Destroy() {
        instance = null;
    }

    /// <summary>
    /// When the global flag turns off the in-game UI, every object in customUIdisableList is
    /// deactivated.
    /// </summary>
    void SetupCustomDebugUtils() {

		if (Globals.instance.disableInGameUI) {
			foreach (GameObject uiObj in customUIdisableList) {
				uiObj.SetActive(false);
			}
		}
	}
}
