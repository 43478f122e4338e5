/*
 * Runs the level-select map scene. Callers pick an entry sequence and target level through the
 * static Load methods before the scene loads, and those values survive the load in static fields.
 * On startup the controller collects the active planets, sets every marker's status by walking the
 * marker graph from firstLevel, waits for readyToStart, and then plays the sequence that
 * PlayStartSequence picks. Each sequence turns input off through AllowInput(false) and most turn
 * it back on when they end. After startup, Update makes the nearest in-range planet current and
 * shows it. LateUpdate derives the camera's Z from its X and moves the camera along with the
 * current planet's orbit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LevelSelectController : MonoBehaviour 
{
	/// <summary>
	/// Set in Awake and cleared in OnDestroy. UpdatePlanetVisibilities calls TweenCameraZ through
	/// this field, so it must point at this object while the scene is live.
	/// </summary>
	public static LevelSelectController instance;
	/// <summary>
	/// A camera handed over by the previous scene. TransitionCameraSequence keeps it at this
	/// scene's camera position for up to 20 frames and then clears the field.
	/// </summary>
	public static Camera incomingTransitionCamera;
	
	public GameObject levelLinkPrefab;
	public GameObject planetaryLinkPrefab;
	
	public Camera UIoverlayCamera;
	
	public tk2dUICamera uiCamera;
	public tk2dUICamera ui2Camera;
	
	public CameraController cameraController;
	public Transform cameraContainer;
	public LevelSelectInputSystem inputSystem;
	/// <summary>
	/// Filled by MakeLink only with connectors whose two markers sit on different planets.
	/// </summary>
	[System.NonSerialized]
	public List<LevelMarkerConnector> interplanetaryLinks = new List<LevelMarkerConnector>();
	public LevelSelectMothership mothership;
	public Transform planetLinkContainer;
	
	public EndingSequence introSequence;
	
	public LevelMarker firstLevel;
	public LevelMarker lastLevel;
	
	public GameObject shareVideoButton;
	public GameObject settingsButton;
	
	public LevelSelectBonusController bonusController;
	public Transform bonusPlanetContainer;
	
	public LevelSelectSequenceTest testSequence;
	public GameObject _testPlanet;
	
	/// <summary>
	/// Written only through CurrentPlanet by UpdatePlanetVisibilities, and null while no planet is
	/// in reveal range. LateUpdate and ApplyCameraDepthEffect read this backing field directly.
	/// </summary>
	private LevelSelectPlanet _currentPlanet;
	public LevelSelectPlanet CurrentPlanet {
		get { return _currentPlanet; }
		set { _currentPlanet = value; }
	}
	
	/// <summary>
	/// StartSequence polls this every frame after setting marker statuses. While it stays false, no
	/// entry sequence plays and _isStarted stays false.
	/// </summary>
	public static bool readyToStart = true;
	/// <summary>
	/// Load and LoadAdditive set this to false; no code shown sets it back to true.
	/// </summary>
	public static bool allowTest = true;
	
	/// <summary>
	/// UpdatePlanetVisibilities compares the camera's field of view against this value with a
	/// strict less-than, and the test is the same for every planet.
	/// </summary>
	[TooltipAttribute("Minimum FoV needed to reveal a planet. If zoomed out too far it won't reveal.")]
	public PerPlatformFloat planetRevealFoV = new PerPlatformFloat(70f);
	/// <summary>
	/// Added to each planet's own radius. With a radius of 3 and the default of 2, the camera must
	/// be closer than 5 units in the XY plane.
	/// </summary>
	[TooltipAttribute("How close to a planet's radius do we need to be to reveal it")]
	public PerPlatformFloat planetRevealDist = new PerPlatformFloat(2f);
	
	/// <summary>
	/// Filled once in StartSequence with the planets active at that moment. ClosestPlanet reads
	/// index 0, so it needs at least one entry.
	/// </summary>
	[System.NonSerialized]
	public List<LevelSelectPlanet> planets = new List<LevelSelectPlanet>();
	/// <summary>
	/// Awake destroys this component if one was left here and then clears the field.
	/// </summary>
	public static AudioListener listenerToDestroy;
	public static bool hasVisited = false;
	/// <summary>
	/// Becomes true at the end of StartSequence's setup. Update and LateUpdate return at once until
	/// then.
	/// </summary>
	private bool _isStarted = false;
	
	/// <summary>
	/// While true, LateUpdate skips the auto-depth step. The post-credits and lava sequences set it
	/// while the mothership approach drives the camera.
	/// </summary>
	public bool disableAutoZ;
	public SmoothDampSettings cameraDepthSmooth = new SmoothDampSettings(0.3f);
	/// <summary>
	/// The smoothed X value that drives auto Z. SetCameraAutoZ snaps it to the camera's current X
	/// so the depth doesn't ease over from an old position after a jump.
	/// </summary>
	private float currentXdepth = 0f;
	
	/// <summary>
	/// Only the latest camera pull tween is kept here. A touch in Update destroys it through
	/// KillPullTween.
	/// </summary>
	public GoTween pullTween;
	public SuperSimpleTweenSettings cameraThrowZoomTween;
	/// <summary>
	/// Stops CheckShareVideoStatus from running twice at once.
	/// </summary>
	private bool checkingVideoStatus = false;
	
	private void Awake()
	{
		hasVisited = true;
		_testPlanet.SetActive(false);
		instance = this;
		GameModel.instance.ARMode = false;
		
		var audioLibrary = AudioLibrary.instance;
		
		MouseCursorUtil.EnsureInstance();
		
		// Hands the scene camera to TransitionCard for its next pan.
		TransitionCard.nextPanCamera = this.cameraController.cam;
		// The container stays at the origin in X and Y, so a planet's world X and Y can be used as
		// the controller's local position. TweenCameraZ moves only the container's Z, which adds
		// to the controller's own auto-depth Z.
		cameraContainer.position = Vector3.zero;
		cameraController.transform.parent = cameraContainer;
		
		if(listenerToDestroy != null)
		{
			GameObject.Destroy(listenerToDestroy);
			listenerToDestroy = null;
		}
		
		// Start also skips InitARButtons when AR is not supported, so the hidden AR objects are
		// never set up.
		if (!ARUtil.IsSupported)
		{
			ARPlanet.gameObject.SetActive(false);
			ARButtonContainer.gameObject.SetActive(false);
		}
		
		// Input stays off until an entry sequence calls AllowInput(true). Both the button fades
		// and the camera input are updated here.
		AllowInput(false, true, true);
	}
	
	
	

	/// <summary>
	/// Load in the rest of the scene, now that serialized data has been read in and merged into
	/// the current game model, or there was a timeout loading the cloud data.
	/// </summary>
	public void 	ReinitializeFromCloud()
	{
		Debug.Log("Cloud data was merged in. Must update level select on demand.");

		bonusController.AwakeCheckBonusLevels();
		// A null visitedNodes makes UnlockNetworkNodes start a fresh list, so every marker
		// reachable from firstLevel gets its status worked out again from the merged model.
		UnlockNetworkNodes(firstLevel, null);
	}
	
	/// <summary>
	/// Turns only the overlay and world cameras on or off. The tk2d UI cameras are handled by
	/// AllowInput.
	/// </summary>
	public void SetCamerasEnabled(bool val)
	{
		UIoverlayCamera.enabled = val;
		cameraController.cam.enabled = val;
	}
	
	public bool HasStarted { get { return _isStarted; } }
	
	/// <summary>
	/// The container's Z tween. TweenCameraZ destroys the previous one before it starts another, so
	/// two Z tweens never run at the same time.
	/// </summary>
	private GoTween cameraZTween;
	public SuperSimpleTweenSettings focusPlanetTween;
	public SuperSimpleTweenSettings focusPlanetFoVTween;
	public Transform camStartTransform;
	public SuperSimpleTweenSettings gotoLevelTween;
	public SuperSimpleTweenSettings gotoLevelPositionTween;
	/// <summary>
	/// The field of view _GotoLevelSequence starts from before it tweens down to the controller's
	/// TargetFoV.
	/// </summary>
	public float gotoLevelStartFoV = 90f;
	public SuperSimpleTweenSettings exitLevelTween;
	public SuperSimpleTweenSettings exitLevelLabelTween;
	public SuperSimpleTweenSettings linkProgressTween;
	public SuperSimpleTweenSettings linkPlanetProgressTween;
	public SuperSimpleTweenSettings linkRevealNodeTween;
	/// <summary>
	/// _GameStartSequence places the camera at gameStartZ with this field of view, then tweens both
	/// to the normal values.
	/// </summary>
	public float gameStartFoV;
	public float gameStartZ;
	public SuperSimpleTweenSettings gameStartGotoTween = new SuperSimpleTweenSettings(2f, GoEaseType.SineInOut);
	public SuperSimpleTweenSettings gameStartGotoPositionTween = new SuperSimpleTweenSettings(2f, GoEaseType.QuintIn);
	public SuperSimpleTweenSettings lavaUpdateRevealTween = new SuperSimpleTweenSettings(2f, GoEaseType.SineInOut);
	public SuperSimpleTweenSettings playLevelPositionTween;
	public SuperSimpleTweenSettings playLevelFoVTween;
	public SuperSimpleTweenSettings playLevelHideLabelTween;
	public float camZoomInFOV = 1f;
	/// <summary>
	/// Chosen before the scene loads. PlayStartSequence turns GotoCurrentLevel into GotoLevel, and
	/// Start can replace GotoCurrentLevel with BonusUnlock or LavaUpdateReveal.
	/// </summary>
	public enum EntrySequenceType
	{
		None,
		GotoLevel,
		ExitFromLevel,
		ProgressFromLevel,
		GameEnding,
		GotoMothership,
		GotoCurrentLevel,
		GameStart,
		BonusUnlock,
		LavaUpdateReveal,
	}
	
	/// <summary>
	/// Start runs after Awake, so input is already off here. The bonus check must run before
	/// NeedsUnlock is read.
	/// </summary>
	private void Start()
	{
		// For after the "Congratulations"...
		bonusController.AwakeCheckBonusLevels();

		// There is a race condition where the community might be sending us back to current level, but exit sequence
		// is expecting the level to be marked complete. Instead, just send to bonus unlock.
		if (bonusController.NeedsUnlock && entrySequenceType == EntrySequenceType.GotoCurrentLevel)
		{
			Debug.Log("skipping normal gamestart - doing bonus unlock");
			entrySequenceType = EntrySequenceType.BonusUnlock;
		}

		// Similar to bonus unlock, but for Lava update unlock, if we complete the last 2015 level after the death ray destroys everything.
		if (ShouldShowLavaPlanetReveal())
		{
			Debug.Log("Must show lava planet reveal.");
			// ShouldShowLavaPlanetReveal returns true only while the type is still
			// GotoCurrentLevel, so this never replaces a BonusUnlock chosen just above.
			entrySequenceType = EntrySequenceType.LavaUpdateReveal;
		}
		
		if (ARUtil.IsSupported)
			InitARButtons();
		
		// Runs as a coroutine so it can wait on readyToStart without blocking the frame.
		StartCoroutine(StartSequence());
	}
	
	private IEnumerator StartSequence()
	{
		// Collect up all planets that are enabled, and initialize their markers/links/progress bars.
		var planetObjs = GameObject.FindObjectsOfType<LevelSelectPlanet>();
		foreach(var obj in planetObjs)
		{
			// Inactive planets never join planets, so they take no part in visibility,
			// closest-planet or marker lookups.
			if(obj.gameObject.activeInHierarchy == false)
				continue;
			
			this.planets.Add(obj);
			obj.UpdateVisibility();
		}
		
		// Statuses are set before the wait, so markers show their real state even while the scene
		// waits on readyToStart.
		UnlockNetworkNodes(firstLevel);
		
		while(readyToStart == false)
			yield return null;
		
		// A started coroutine runs up to its first yield at once, so entry sequences that place
		// the camera do so here. The instant visibility pass below then picks the planet at the
		// new position.
		PlayStartSequence();
		
		UpdatePlanetVisibilities(true);
		
		// Zero-length fades hide these buttons at once. AllowInput fades them back in when a
		// sequence turns input on.
		shareVideoButton.FadeOutSprites(0f, GoEaseType.Linear);
		settingsButton.FadeOutSprites(0f, GoEaseType.Linear);
		AREnterButton.FadeOutSprites(0f, GoEaseType.Linear);
		
		if (incomingTransitionCamera != null)
			StartCoroutine(TransitionCameraSequence());
		
		// From here on, Update and LateUpdate do their work.
		_isStarted = true;
		
		// the scene audio should start after everything is completed, in case the scene stuff halted the frame before.
		yield return null;
		if (SceneAudio.instance != null)
			SceneAudio.instance.Startup();
	}
	
	private IEnumerator TransitionCameraSequence()
	{
		// Follows for at most 20 frames and stops early if the camera is destroyed. The field is
		// cleared afterwards so a later load can't reuse a stale camera.
		for (int i = 0; i < 20; i++)
		{
			if (incomingTransitionCamera != null)
				incomingTransitionCamera.transform.position = cameraController.cam.transform.position;
			else {
				Debug.Log("TransitionCamera must have been destroyed..?");
				break;
			}
			yield return null;
		}
		incomingTransitionCamera = null;
	}
	
	/// <summary>
	/// Depth-first walk over marker.links. nodesAway counts the uncompleted markers on the path so
	/// far, and completed markers don't raise it. Example: firstLevel is completed and links to A,
	/// which is not. A gets 0 and is Unlocked. A's link B gets 1 and is Locked. B's link C gets 2
	/// and is Hidden. The first path to reach a marker decides its status.
	/// </summary>
	public void UnlockNetworkNodes(LevelMarker marker, List<LevelMarker> visitedNodes = null, int nodesAway = 0)
	{
		// The top-level call gets a fresh list, and the recursive calls share it.
		if(visitedNodes == null)
			visitedNodes = new List<LevelMarker>();
	
		// Keeps cycles in the link graph from recursing forever and sets each marker only once.
		if(visitedNodes.Contains(marker))
			return;
		
		visitedNodes.Add(marker);
		
		if (marker.IsCompleted)
		{
			marker.SetStatus(LevelMarker.Status.Completed, 0f, GoEaseType.ExpoOut);
		}
		else {
			if(nodesAway == 0)
				marker.SetStatus(LevelMarker.Status.Unlocked, 0f, GoEaseType.ExpoOut);
			else if(nodesAway == 1)
				marker.SetStatus(LevelMarker.Status.Locked, 0f, GoEaseType.ExpoOut);
			else
				marker.SetStatus(LevelMarker.Status.Hidden, 0f, GoEaseType.ExpoOut);
			
			// Only uncompleted markers push the markers after them one step further toward Hidden.
			nodesAway++;
		}
		
		foreach(var link in marker.links)
			UnlockNetworkNodes(link, visitedNodes, nodesAway);
	}
	
	private void Update()
	{
		if (!_isStarted)
			return;
		
		UpdatePlanetVisibilities();
		
		// A touch with either finger cancels a running pull so the camera doesn't fight the
		// player's drag.
		if (TouchUtil.TouchDown(0) || TouchUtil.TouchDown(1))
			KillPullTween();
		
		AndroidBackButton();
	}
	
	
	
	private void LateUpdate()
	{
		if (!_isStarted)
			return;
		if (!disableAutoZ)
			this.ApplyCameraDepthEffect();
		// Runs after the depth step. It moves the camera by the orbit's per-frame offset in world
		// space so the camera follows a moving planet.
		if (_currentPlanet != null && _currentPlanet.orbit != null)
			cameraController.xform.Translate(_currentPlanet.orbit.deltaPos, Space.World);
	}
	
	/// <summary>
	/// Builds a target X from the camera's local X, blended toward the current planet's X by
	/// PlanetObjectVisibility. Mathf.Lerp clamps the blend to 0..1. Example: a camera at 10, a
	/// planet at 20 and a visibility of 0.5 give 15. The target is smoothed into currentXdepth and
	/// turned into local Z.
	/// </summary>
	private void ApplyCameraDepthEffect()
	{
		float targetXdepth = cameraController.xform.localPosition.x;
		if(_currentPlanet != null)
			targetXdepth = Mathf.Lerp(targetXdepth, _currentPlanet.transform.position.x, _currentPlanet.PlanetObjectVisibility);
		
		currentXdepth = cameraDepthSmooth.GetValue(currentXdepth, targetXdepth);
		float z = GetAutoZ(currentXdepth);
		cameraController.xform.SetLocalZ(z);
	}
	
	public void SetCameraAutoZ() {
		currentXdepth = cameraController.xform.localPosition.x;
	}
	
	/// <summary>
	/// Negative X is clamped to 0, so Z never drops below -15, and every 30 units of X raise Z by
	/// 5. Example: x = 60 gives 60/30*5 - 15 = -5, and x = -10 gives -15.
	/// </summary>
	public float GetAutoZ(float x) {
		return Mathf.Max(0, x)/30f*5f + -15f;
	}
	
	public Vector3 ApplyAutoZ(Vector3 input)
	{
		input.z = GetAutoZ(input.x);
		return input;
	}

	public LevelSelectPlanet ClosestPlanet
	{
		get {
			// Distances are measured in the XY plane, because Vector2.Distance drops Z. If every
			// planet is 100000 or more away, planets[0] is returned.
			float closestDist = 100000;
			// An empty planets list makes this index throw.
			LevelSelectPlanet closetPlanet = planets[0];
			foreach(LevelSelectPlanet planet in planets) {
				float dist = Vector2.Distance(planet.transform.position, cameraController.cam.transform.position);
				if(dist < closestDist) {
					closetPlanet = planet;
					closestDist = dist;
				}
			}
			return closetPlanet;
		}
	}

	private void UpdatePlanetVisibilities(bool instant = false)
	{
		// Used as a multiplier on the configured tween lengths. A multiplier of 0 makes every
		// show/hide tween and TweenCameraZ call instant.
		float duration = (instant ? 0f : 1f);
		
		LevelSelectPlanet bestMatch = null;
		float bestDistance = 10000f;
		
		foreach (var planet in planets)
		{
			var dist = Vector2.Distance(planet.transform.position, cameraController.cam.transform.position);
			// The field-of-view test is the same for every planet, so zoomed out past
			// planetRevealFoV no planet becomes current.
			bool withinRange = (dist < planet.radius+planetRevealDist.Value && cameraController.cam.fieldOfView < planetRevealFoV.Value);
			
			if (dist < bestDistance && withinRange)
			{
				bestMatch = planet;
				bestDistance = dist;
			}
		}
		
		
		// Show, hide and Z tweens start only when the current planet changes, not every frame.
		if (bestMatch != this.CurrentPlanet)
		{
			if (this.CurrentPlanet != null) {
				CurrentPlanet.ShowPlanet(false, duration);
				if(bestMatch == null) { // we weren't switching to another planet, so finish returning to initial camZ
					instance.TweenCameraZ(0f, CurrentPlanet.config.hideCamZTween.duration*duration, CurrentPlanet.config.hideCamZTween.easeType);
				}
			}
			
			this.CurrentPlanet = bestMatch;
			if (this.CurrentPlanet != null) {
				CurrentPlanet.ShowPlanet(true, duration);
				// The container's target Z is the planet config's pull value times this planet's
				// pullCameraZScaler.
				instance.TweenCameraZ(_currentPlanet.config.planetPullZ.Value*_currentPlanet.pullCameraZScaler, _currentPlanet.config.showCamZTween.duration*duration, _currentPlanet.config.showCamZTween.easeType);
				
				// If the camera was flung into range (squared throw speed above 0.1), the throw is
				// stopped and the camera is tweened onto the planet. The tween is kept in
				// pullTween so a touch can cancel it.
				if (cameraController.throwVelocity.sqrMagnitude > 0.1f) {
					cameraController.throwVelocity = Vector2.zero;
					pullTween = Go.to(cameraController.xform, cameraThrowZoomTween.duration, Go.GetConfig.position(CurrentPlanet.transform).setEaseType(cameraThrowZoomTween.easeType) );
				}
			}
		}
	}
	
	public void KillPullTween()
	{
		if(pullTween != null) {
			pullTween.destroy();
			pullTween = null;
		}
	}
	
	private void OnDestroy()
	{
		instance = null;
	}
	
	public LevelMarkerConnector MakeLink(LevelMarker markerOne, LevelMarker markerTwo)
	{
		bool externalLink = markerOne.planet != markerTwo.planet;
		// The prefab is chosen by whether both markers share a planet. Inside this method the
		// local named instance hides the static field.
		var go = Object.Instantiate(externalLink ? planetaryLinkPrefab : levelLinkPrefab);
		go.SetActive(true);
		var instance = go.GetComponent<LevelMarkerConnector>();
		// Links on one planet go under that planet's linksContainer. Links between planets go
		// under planetLinkContainer and are recorded in interplanetaryLinks.
		if (externalLink == false) {
			instance.transform.parent = markerOne.planet.linksContainer.transform;
		} else {
			instance.transform.parent = planetLinkContainer;
			interplanetaryLinks.Add(instance);
		}
		instance.BuildConnection(markerOne, markerTwo);
		return instance;
	}
	
	public void AllowInput(bool val, bool updateButtons=true, bool updateCameraInput=true)
	{
		// The UI cameras are set first because UpdateShareVideoButton and ShowHideARButtons read
		// uiCamera.enabled to decide between fading in and fading out.
		uiCamera.enabled = val;
		ui2Camera.enabled = val;
		
		if(updateCameraInput)
		{
			cameraController.enabled = val;
			inputSystem.InputEnabled = val;
		}
		
		if (updateButtons)
		{
			UpdateShareVideoButton();
			ShowSettingsButton(val);
			ShowHideARButtons();
		}
	}
	
	public void ShowSettingsButton (bool val)
	{
		if (val)
			settingsButton.FadeInSprites(1f, GoEaseType.SineInOut);
		else
			settingsButton.FadeOutSprites(.5f, GoEaseType.ExpoOut);
	}
	
	public bool ShowShareVideoButton { 
		get { return (RecordingUtil.HasRecording() && !RecordingUtil.DidDiscardLastVideo()) && false; }
	}
	/// <summary>
	/// A fade-out takes half the given duration. The button shows only while uiCamera is enabled.
	/// </summary>
	private void UpdateShareVideoButton (float duration = 1f)
	{
		if (uiCamera.enabled && ShowShareVideoButton)
			shareVideoButton.FadeInSprites(duration, GoEaseType.SineInOut);
		else
			shareVideoButton.FadeOutSprites(duration * .5f, GoEaseType.ExpoOut);
	}
	
	private void OnClickShareVideo ()
	{
		RecordingUtil.PreviewRecording();
		if (!checkingVideoStatus)
			StartCoroutine(CheckShareVideoStatus());
	}
	
	private IEnumerator CheckShareVideoStatus ()
	{
		checkingVideoStatus = true;
		// Polls every frame until no recording remains, then refreshes the button and clears the
		// guard flag.
		while(true)
		{
			if(!RecordingUtil.HasRecording())
			{
				UpdateShareVideoButton();
				checkingVideoStatus = false;
				break;
			}
			yield return null;
		}
	}
	
	private void OnPressButton ()
	{
		// the tk2dUIItem will set this to true when it's pressed, even if its collider is disabled.
		// we need to find a way to set it back to false.
		// (it's not really preventing the scene from interacting with the planet - it was just preventing a level click for the frame...)
		inputSystem.preventClick = true;
	}
	
	private void OnClickSettings ()
	{
		// Camera input, map input and the button colliders go off while settings are open, and
		// OnSettingsClosed turns them back on.
		inputSystem.preventClick = true;
		SettingsScreen.Open();
		Blur(0f, 0f, GoEaseType.ExpoOut);
		Blur(5f, 2f, GoEaseType.ExpoOut);
		cameraController.inputEnabled = false;
		inputSystem.preventClick = true;
		inputSystem.InputEnabled = false;
		settingsButton.GetComponent<Collider2D>().enabled = false;
		shareVideoButton.GetComponent<Collider2D>().enabled = false;
		shareVideoButton.FadeOutSprites(0.25f, GoEaseType.ExpoOut);
	}
	
	public void OnSettingsStartClosing(float duration)
	{
		// Only the share button is refreshed as settings start closing. Input returns in
		// OnSettingsClosed.
		UpdateShareVideoButton(0.25f);
		Blur(0f, duration, GoEaseType.Linear);
	}
	
	public void OnSettingsClosed ()
	{
		cameraController.inputEnabled = true;
		// preventClick is set again so the frame of the closing tap can't register as a level
		// click.
		inputSystem.preventClick = true;
		inputSystem.InputEnabled = true;
		settingsButton.GetComponent<Collider2D>().enabled = true;
		ShowSettingsButton(true);
		shareVideoButton.GetComponent<Collider2D>().enabled = true;
	}
	
	private void Blur (float targetBlur, float duration, GoEaseType easeType)
	{
	}
	
	public void TweenCameraZ(float targetZ, float duration, GoEaseType easeType)
	{
		// Any running Z tween is destroyed first, so a new target always wins.
		if(cameraZTween != null)
			cameraZTween.destroy();
		
		// Exactly zero sets Z right away. This is the path UpdatePlanetVisibilities takes when it
		// runs instantly.
		if(duration == 0f) {
			cameraContainer.SetLocalZ(targetZ);
		}
		else {
			cameraZTween = cameraContainer.TweenLocalZPosition(targetZ, duration, easeType);
		}
	}
	
	public void ZoomToPlanet(LevelSelectPlanet planet)
	{
		StartCoroutine(_ZoomToPlanetSequence(planet));
	}
	
	private IEnumerator _ZoomToPlanetSequence(LevelSelectPlanet planet)
	{
		AllowInput(false);
		cameraController.manageFoV = false;
		
		float duration = (focusPlanetTween.duration);
		// Uses the planet's world position as the controller's local position, which works because
		// the container sits at the origin in X and Y.
		cameraController.transform.TweenLocalPosition(planet.transform.position.SetZ(cameraController.defaultZ), duration, focusPlanetTween.easeType);
		Go.to(cameraController.xform, duration, new GoTweenConfig().localRotation(Vector3.zero).setEaseType(focusPlanetTween.easeType) );
		
		Go.to(cameraController.cam, focusPlanetFoVTween.duration, new GoTweenConfig().floatProp("fieldOfView", cameraController.minFoV).setEaseType(focusPlanetFoVTween.easeType) );
		
		// Waits for the longer of the move and the zoom before giving control back.
		yield return new WaitForSeconds(Mathf.Max(duration, focusPlanetFoVTween.duration));
		AllowInput(true);
		// TargetFoV is synced to the current field of view before manageFoV goes back on, so the
		// controller doesn't jump to an old target.
		cameraController.TargetFoV = cameraController.cam.fieldOfView;
		cameraController.manageFoV = true;
	}
	
	public void ZoomToShip(Transform targetXForm)
	{
		// The ship bridge scene loads only once the transition card finishes.
		StartCoroutine(_ZoomToTargetSequence(targetXForm, delegate() { SceneManager.LoadScene(Scenes.SHIPBRIDGE); }));
	}
	
	private IEnumerator _ZoomToTargetSequence(Transform targetXForm, System.Action onComplete)
	{
		AllowInput(false);
		
		// A null target skips the camera move and goes straight to the audio fade and the
		// transition card, as LoadCredits does.
		if(targetXForm != null)
		{
			cameraController.manageFoV = false;
			
			float duration = (focusPlanetTween.duration);
			cameraController.transform.TweenLocalPosition(targetXForm.position.SetZ(cameraController.defaultZ), duration, focusPlanetTween.easeType);
			Go.to(cameraController.xform, duration, new GoTweenConfig().localRotation(Vector3.zero).setEaseType(focusPlanetTween.easeType) );
			
			Go.to(cameraController.cam, focusPlanetFoVTween.duration, new GoTweenConfig().floatProp("fieldOfView", cameraController.minFoV).setEaseType(focusPlanetFoVTween.easeType) );
			
			yield return new WaitForSeconds(Mathf.Max(duration, focusPlanetFoVTween.duration));
		}
		
		// Fade out, allow scene to load from caller.
		SceneAudio.instance.FadeOut(true);
		// TransitionCard.Basic receives onComplete, which performs the actual scene load.
		TransitionCard.Basic(onComplete);
	}
	
	public static void ConfigureLoad (EntrySequenceType sequenceType, string sequenceTarget)
	{
		// Only sets the statics, without loading. The next level-select Start and
		// PlayStartSequence pick them up.
		entrySequenceType = sequenceType;
		entrySequenceTarget = sequenceTarget;
	}
	
	public static void LoadForExitLevel (string levelID, bool asynch=false)
	{
		entrySequenceType = EntrySequenceType.ExitFromLevel;
		entrySequenceTarget = levelID;
		Load(asynch);
	}
	
	public static void LoadForLevelProgression (string levelID, bool asynch=false)
	{
		entrySequenceType = EntrySequenceType.ProgressFromLevel;
		entrySequenceTarget = levelID;
		Load(asynch);
	}
	
	public static void LoadAndShowLevel (string levelID, bool asynch=false)
	{
		entrySequenceType = EntrySequenceType.GotoLevel;
		entrySequenceTarget = levelID;
		Load(asynch);
	}
	
	/// <summary>
	/// The target is left as it was, since the ending sequence doesn't use one.
	/// </summary>
	public static void LoadAndShowEnding (bool asynch=false)
	{
		entrySequenceType = EntrySequenceType.GameEnding;
		Load(asynch);
	}
	
	public static void LoadToFurthestLevel (bool asynch=false)
	{
		entrySequenceType = EntrySequenceType.GotoCurrentLevel;
		Load(asynch:false);
	}
	
	public static void LoadForPostCredits ()
	{
		entrySequenceType = EntrySequenceType.BonusUnlock;
		Load(asynch:false);
	}

	public static void LoadToMothership ()
	{
		entrySequenceType = EntrySequenceType.GotoMothership;
		Load(false);
	}
	
	/// <summary>
	/// Replaces the current scene. The static entry fields keep their values across the load.
	/// </summary>
	private static void Load (bool asynch=false)
	{
		allowTest = false;
		
		SceneManager.LoadScene(Scenes.LEVEL_SELECT);
	}
	
	/// <summary>
	/// Adds the level-select scene to the current one. The entry type last configured is played.
	/// </summary>
	public static void LoadAdditive ()
	{
		allowTest = false;
		
		SceneManager.LoadScene(Scenes.LEVEL_SELECT, LoadSceneMode.Additive);
	}

	/// <summary>
	/// Nothing here resets these after use, so a reload that isn't configured plays the last
	/// sequence again.
	/// </summary>
	private static EntrySequenceType entrySequenceType = EntrySequenceType.None;
	private static string entrySequenceTarget = null;
	private EntrySequenceType PlayStartSequence()
	{
		EntrySequenceType seq = entrySequenceType;
		
		LevelMarker target = null;
		string targetName = entrySequenceTarget;
		
		// Resolves to the furthest unlocked level. If bonus levels are unlocked and the last level
		// is completed, the first Unlocked marker on a bonus planet other than ARPlanet is used
		// instead. It then plays as GotoLevel.
		if(seq == EntrySequenceType.GotoCurrentLevel)
		{
			string furthestLevel = GameModel.instance.FarthestUnlockedLevel();
			targetName = furthestLevel;
			
			// if they unlocked bonus planets and beat them all, we should show the bonus planet they have intel for.
			if (GameModel.instance.HasUnlockedBonusLevels && GameModel.instance.HasCompletedLastLevel)
			{
				bool found = false;
				foreach (var planet in bonusController.bonusPlanets)
				{
					if (planet == ARPlanet)
						continue;
					
					foreach (var marker in planet.levelMarkers)
					{
						if (marker.status == LevelMarker.Status.Unlocked)
						{
							targetName = marker.LevelID;
							found = true;
							break;
						}
					}
					if (found)
						break;
				}
			}
			
			seq = EntrySequenceType.GotoLevel;
		}
		
		// Linear search over every planet's markers, where the first matching LevelID wins. An
		// empty or null name leaves target null.
		if(!string.IsNullOrEmpty(targetName))
		{
			foreach(var planet in planets)
			{
				foreach(var marker in planet.levelMarkers)
				{
					if(marker.LevelID == targetName)
					{
						target = marker;
						break;
					}
				}
				if(target != null)
					break;
					
			}
		}
		
		
		
		// An exit request with an unknown level ID falls back to showing firstLevel.
		if(seq == EntrySequenceType.ExitFromLevel && target == null)
		{
			Debug.Log ("bad exitlevel target. recovering.");
			seq = EntrySequenceType.GotoLevel;
			target = firstLevel;
		}
		
		switch(seq)
		{
		case EntrySequenceType.None: /*nothing*/ break;
		case EntrySequenceType.GotoLevel:
			StartCoroutine (_GotoLevelSequence(target));
			break;
		case EntrySequenceType.ExitFromLevel:
			StartCoroutine (_ExitLevelSequence(target));
			break;
		case EntrySequenceType.ProgressFromLevel:
			// Progression with no matching marker starts nothing, so input stays off.
			if(target != null)
				StartCoroutine (_LevelProgressSequence(target));
			break;
		case EntrySequenceType.GameEnding:
			StartCoroutine (_GameEndingSequence());
			break;
		case EntrySequenceType.GameStart:
			StartCoroutine (_GameStartSequence());
			break;
		case EntrySequenceType.GotoMothership:
			StartCoroutine (_GotoMothershipSequence());
			break;
		case EntrySequenceType.BonusUnlock:
			StartCoroutine (_PostCreditsSequence());
			break;
		case EntrySequenceType.LavaUpdateReveal:
			StartCoroutine (_LavaUpdateRevealSequence());
			break;
		}
		return seq;
	}
	
	public LevelMarker GetMarkerByID(string levelID)
	{
		// Searches only the planets gathered in StartSequence and returns null before then or when
		// no ID matches.
		foreach(var planet in planets)
		{
			foreach(var marker in planet.levelMarkers)
				if(marker.LevelID == levelID)
					return marker;
		}
		
		return null;
	}
	
	private IEnumerator _GotoLevelSequence(LevelMarker marker)
	{
		// The camera starts above the marker's planet at camStartTransform's Z with the wide
		// gotoLevelStartFoV, and visibility is snapped to match at once.
		cameraController.xform.position = marker.planet.transform.position.SetZ(camStartTransform.position.z);
		cameraController.manageFoV = false;
		cameraController.cam.fieldOfView = gotoLevelStartFoV;
		UpdatePlanetVisibilities(true);
		
		// Two frames pass before the zoom tweens start.
		yield return null;
		yield return null;
		
		Vector3 endPos = marker.planet.transform.position;
		endPos.z = cameraController.defaultZ;
		
		cameraController.xform.TweenLocalPosition(endPos, gotoLevelPositionTween.duration, gotoLevelPositionTween.easeType);
		gotoLevelTween.FloatTween(cameraController.cam, "fieldOfView", cameraController.TargetFoV);
		
		yield return new WaitForSeconds(gotoLevelPositionTween.duration);
		
		// The follow-up waits only for the position tween's length, then adopts whatever field of
		// view the camera has at that moment.
		cameraController.TargetFoV = cameraController.cam.fieldOfView;
		cameraController.manageFoV = true;
		AllowInput(true);
	}
	
	public IEnumerator _ExitLevelSequence(LevelMarker marker, bool unlockAtEnd=true, bool focusOnMarker = false)
	{
		AllowInput(false);
		
		// The label starts hidden and fades in near the end.
		marker.visuals.LabelAlpha = 0f;
		Vector3 pos = marker.planet.transform.position;
		if(focusOnMarker)
			pos = marker.transform.position;
		// The camera jumps straight to the marker's planet (or the marker itself when
		// focusOnMarker is set) with its auto-depth Z. SetCameraAutoZ then keeps the smoothing
		// from easing in from the old X.
		pos.z = GetAutoZ(pos.x);
		cameraController.transform.position = pos;
		
		UpdatePlanetVisibilities(true);
		SetCameraAutoZ();
		
		// The label fade starts after three quarters of exitLevelTween and manageFoV turns on
		// after the full length. Example: a 2s tween starts the fade at 1.5s and turns manageFoV
		// on at 2s.
		yield return new WaitForSeconds(exitLevelTween.duration*0.75f);
		exitLevelLabelTween.FloatTween(marker.visuals, "LabelAlpha", 1f);
		
		yield return new WaitForSeconds(exitLevelTween.duration*0.25f);
		cameraController.manageFoV = true;
		
		// Coming back from an AR-planet level puts the scene in AR state, so the close button
		// shows instead of the enter button.
		if (marker.planet == ARPlanet)
			inARworld = true;
		
		// keep playing until transition card is over
		if (unlockAtEnd)
		{
			// With unlockAtEnd false, as _LevelProgressSequence uses it, input stays off for the
			// caller to restore.
			while (TransitionCard.isRunning)
				yield return null;
			AllowInput(true);
		}
	}
	
	private IEnumerator _GotoMothershipSequence()
	{
		AllowInput(false);
		
		// Jumps to the mothership at the default Z, waits the exit-tween length, then turns input
		// back on.
		Transform xform = mothership.transform;
		Vector3 pos = xform.position;
		pos.z = cameraController.defaultZ;
		cameraController.transform.position = pos;
		
		yield return new WaitForSeconds(exitLevelTween.duration);
		cameraController.manageFoV = true;
		
		AllowInput(true);
	}
	
	private void LevelProgress_HideLinks(LevelMarker progressTarget)
	{
		// Sets each outgoing connector to zero progress and each linked marker to Locked at once,
		// so the progression can draw them from empty. A missing connector would throw here.
		foreach(var link in progressTarget.links)
		{
			LevelMarkerConnector connector = progressTarget.GetConnectorForLink(link);
			connector.Progress = 0f;
			link.SetStatus(LevelMarker.Status.Locked, 0f, GoEaseType.ExpoOut);
		}
	}
	
	private IEnumerator _LevelProgressSequence(LevelMarker progressTarget, bool showExitSequence=true)
	{
		// Steps: hide links, replay the exit view, draw the connectors, unlock the linked markers,
		// then reveal the next planet's nodes or autoplay. Input stays off throughout until the
		// end.
		LevelProgress_HideLinks(progressTarget);
		bool singleLink = progressTarget.links.Count == 1;
		// Whether the progression is interplanetary is decided by the first link only.
		bool interplanetary = progressTarget.links.Count > 0 && progressTarget.links[0].planet != progressTarget.planet;
		
		if (interplanetary) {
			// Hides the destination planet's nodes, except the entry marker, before the camera
			// gets there. RevealPlanetNodes brings them back later.
			HidePlanetNodes(progressTarget.links[0].planet, progressTarget.links[0]);
		}
		
		if(showExitSequence)
		{
			// Input stays off after the exit view, then there is a one-second pause before drawing
			// starts.
			yield return StartCoroutine(_ExitLevelSequence(progressTarget, false));

			yield return new WaitForSeconds(1f);
		}
		
		if (interplanetary) {
			progressTarget.links[0].planet.isBeingRevealed = true;
		}
		
		if(progressTarget.links.Count > 0)
		{
		
			// One sound instance covers the whole drawing and is stopped once the link tween
			// length has passed.
			TatInstance inst = AudioLibrary.sfx(interplanetary ? LevelSelectAudioLibrary.instance.newPlanetDraw : LevelSelectAudioLibrary.instance.newLevelDraw);
			
			SuperSimpleTweenSettings linkTween = (interplanetary ? linkPlanetProgressTween : linkProgressTween);
			foreach(var link in progressTarget.links)
			{
				LevelMarkerConnector connector = progressTarget.GetConnectorForLink(link);
				connector.TweenProgress(1f, linkTween.duration, linkTween.easeType);
			}
			
			// Only a single outgoing link moves the camera, to the linked marker's planet.
			if(singleLink)
			{
				LevelMarker target = progressTarget.links[0];
				cameraController.xform.TweenLocalPosition(target.planet.transform.position.SetZ(cameraController.defaultZ), linkTween.duration, linkTween.easeType);
			}
			
			yield return new WaitForSeconds(linkTween.duration);
			inst.Stop();
		}
		
		// Turns on only the first UI camera. Camera input and buttons stay off until
		// AllowInput(true) at the end.
		this.uiCamera.enabled = true;
		foreach(var link in progressTarget.links)
		{
			bool isPlanetaryLink = link.planet != progressTarget.planet;
			
			if(isPlanetaryLink)
				link.SFXTrigger(LevelSelectAudioLibrary.instance.newPlanetUnlock);
			else
				link.SFXTrigger(LevelSelectAudioLibrary.instance.levelUnlock);
			
			link.SetStatus(LevelMarker.Status.Unlocked, linkRevealNodeTween.duration, linkRevealNodeTween.easeType);
		}
		
		if(progressTarget.links.Count > 0)
			yield return new WaitForSeconds(linkRevealNodeTween.duration);
		
		foreach(var link in progressTarget.links)
			link.visuals.OnDoneProgressionTween();
		
		// With exactly one link, the next planet's nodes are revealed when it is a different
		// planet. With autoPlayNextLevel set, the next level launches and this sequence ends
		// without turning input back on.
		if(progressTarget.links.Count == 1)
		{
			LevelMarker target = progressTarget.links[0];
			if(progressTarget.planet != target.planet)
				StartCoroutine(RevealPlanetNodes(target.planet, target));
			
			if(Globals.instance.autoPlayNextLevel)
			{
				PlayLevel(target);
				yield break;
			}
		}
		
		if (interplanetary) {
			progressTarget.links[0].planet.isBeingRevealed = false;
			
			// review
			if (progressTarget.links[0].planet.askForReview && !GameModel.instance.HasAskedForReview)
			{
				// The review prompt is shown at most once, because HasAskedForReview is saved
				// before asking.
				GameModel.instance.HasAskedForReview = true;
				ReviewTool.AskForReview();
			}
		}

		AllowInput(true);
	}
	
	private void HidePlanetNodes(LevelSelectPlanet planet, LevelMarker excludeNode=null)
	{
		// Every marker on the planet except excludeNode is hidden. A null excludeNode hides them
		// all.
		foreach(var marker in planet.levelMarkers)
		{
			if(marker != excludeNode)
				marker.visuals.PlanetHide();
		}
	}
	
	private IEnumerator RevealPlanetNodes(LevelSelectPlanet planet, LevelMarker startNode)
	{
		// Breadth-first queue seeded with every link of startNode, without filtering by planet.
		// startNode itself is not revealed here.
		List<LevelMarker> revealNodes = new List<LevelMarker>();
		revealNodes.AddRange(startNode.links);

		int currentNodeIndex = 0;
		// Each node is revealed, then its own planetRevealDelay passes before its same-planet
		// neighbours join the queue. Example: S links A, and A links B and C, so the reveal order
		// is A, B, C, with each followed by its delay.
		while(currentNodeIndex < revealNodes.Count)
		{
			LevelMarker currentNode = revealNodes[currentNodeIndex];
			currentNode.visuals.PlanetReveal();
			yield return new WaitForSeconds(currentNode.visuals.settings.planetRevealDelay);
			
			for(int i= 0; i < currentNode.links.Count; i++)
				if (currentNode.links[i].planet == planet && !revealNodes.Contains(currentNode.links[i]))
					revealNodes.Add(currentNode.links[i]);
			
			currentNodeIndex++;
		}
	}
	
	private IEnumerator _GameStartSequence()
	{
		AllowInput(false);
		
		// The camera starts over the first planet at gameStartZ with gameStartFoV. The first
		// planet's other nodes are hidden and the first level is set to Locked.
		LevelSelectPlanet firstPlanet = firstLevel.planet;
		Transform targetZoomXForm = firstPlanet.transform;
		
		cameraController.xform.position = firstPlanet.transform.position.SetZ(gameStartZ);
		cameraController.manageFoV = false;
		cameraController.cam.fieldOfView = gameStartFoV;
		UpdatePlanetVisibilities(true);
		HidePlanetNodes(firstPlanet, firstLevel);
		
		firstLevel.SetStatus(LevelMarker.Status.Locked, 0f, GoEaseType.ExpoOut);
		
		yield return null;

		// The Locked status is applied again on each of the next two frames before the zoom
		// starts.
		firstLevel.SetStatus(LevelMarker.Status.Locked, 0f, GoEaseType.ExpoOut);
		
		yield return null;
		
		firstLevel.SetStatus(LevelMarker.Status.Locked, 0f, GoEaseType.ExpoOut);

		Vector3 endPos = targetZoomXForm.position;
		endPos.z = cameraController.defaultZ;
		
		cameraController.xform.TweenLocalPosition(endPos, gameStartGotoPositionTween.duration, gameStartGotoPositionTween.easeType);
		gameStartGotoTween.FloatTween(cameraController.cam, "fieldOfView", cameraController.TargetFoV);
		
		yield return new WaitForSeconds(gameStartGotoPositionTween.duration);
		
		cameraController.TargetFoV = cameraController.cam.fieldOfView;
		cameraController.manageFoV = true;
		
		// After the zoom, the first level unlocks with a sound. Input comes back before the rest
		// of the planet's nodes are revealed, so the player can act while they appear.
		firstLevel.SFXTrigger(LevelSelectAudioLibrary.instance.newPlanetUnlock);
		firstLevel.SetStatus(LevelMarker.Status.Unlocked, linkRevealNodeTween.duration, linkRevealNodeTween.easeType);
		yield return new WaitForSeconds(linkRevealNodeTween.duration);
		firstLevel.visuals.OnDoneProgressionTween();
		
		AllowInput(true);
		yield return StartCoroutine(RevealPlanetNodes(firstPlanet, firstLevel));
		
		yield return null;
	}
	
	
	// this is called after the credits sequence
	private IEnumerator _PostCreditsSequence()
	{
		// Auto depth is off while the mothership approach moves the camera. The AR planet is
		// hidden and later restored to whatever active state it had.
		disableAutoZ = true;
		
		// hide after
		bool wasARplanetVisible = ARPlanet.gameObject.activeSelf;
		ARPlanet.gameObject.SetActive(false);
		yield return StartCoroutine(bonusController.PostCredits_MothershipApproach());
		
		// add delay after
		yield return new WaitForSeconds(2f);
		
		yield return StartCoroutine(bonusController.BonusUnlockSequence());
		disableAutoZ = false;
		ARPlanet.gameObject.SetActive(wasARplanetVisible);
		AllowInput(true);
	}
	
	
	
	private bool ShouldShowLavaPlanetReveal ()
	{
		// Only the GotoCurrentLevel entry can trigger this reveal.
		if (entrySequenceType != EntrySequenceType.GotoCurrentLevel)
			return false;
		
		// True when the last level of the planet with index 5 is completed and the first level of
		// the planet with index 6 is not.
		var lavaStart = Globals.instance.GetFirstLevelOfPlanet(6);
		var techEnd =  Globals.instance.GetLastLevelOfPlanet(5);
		if (GameModel.instance.HasCompletedLevel(techEnd.levelID) && ! GameModel.instance.HasCompletedLevel(lavaStart.levelID)) {
			return true;
		}
		return false;
	}
	
	private IEnumerator _LavaUpdateRevealSequence ()
	{
		disableAutoZ = true;
		var lavaStartLevel = Globals.instance.GetFirstLevelOfPlanet(6);
		// The marker to progress from is found through the first backlink of the new planet's
		// first level.
		var techEndMarker = GetMarkerByID(lavaStartLevel.backlinks[0]);
		// Links are emptied before the approach so the later progression draws them in from
		// nothing.
		LevelProgress_HideLinks(techEndMarker);
		
		bool wasARplanetVisible = ARPlanet.gameObject.activeSelf;
		ARPlanet.gameObject.SetActive(false);
		yield return StartCoroutine(bonusController.PostCredits_MothershipApproach());
		
		yield return new WaitForSeconds(2f);
		disableAutoZ = false;
		// After the approach and a two-second pause, the camera zooms to minFoV and moves to the
		// marker at its auto-depth Z.
		Go.to(cameraController.cam, lavaUpdateRevealTween.duration, Go.GetConfig.floatProp("fieldOfView", cameraController.minFoV).setEaseType(lavaUpdateRevealTween.easeType));
		cameraController.transform.TweenPosition(ApplyAutoZ(techEndMarker.transform.position), lavaUpdateRevealTween.duration, lavaUpdateRevealTween.easeType);
		
		yield return new WaitForSeconds(lavaUpdateRevealTween.duration);
		
		// Runs the progression without the exit view, since the camera is already in place.
		yield return StartCoroutine(_LevelProgressSequence(techEndMarker, false));
		
		disableAutoZ = false;
		ARPlanet.gameObject.SetActive(wasARplanetVisible);
		
		AllowInput(true);
	}
	
	private IEnumerator _GameEndingSequence ()
	{
		AllowInput(false);
		
		// The ending runs as a coroutine on introSequence's own component. Input here stays off.
		introSequence.StartCoroutine(introSequence.RunSequence());
		yield break;
	}

	
	public void PlayLevel(LevelMarker marker)
	{
		// The AR planet's levels play in AR mode; every other launch leaves it.
		GameModel.instance.ARMode = marker.planet == ARPlanet;
		StartCoroutine(_PlayLevelSequence(marker));
	}
	
	private IEnumerator _PlayLevelSequence(LevelMarker marker)
	{
		AllowInput(false);
		
		// The move time scales with XY distance to the marker, divided by 4, and never drops below
		// 0.4s. Example: a distance of 8 with a 0.5s setting gives 1s, and a distance of 1 gives
		// 0.125s, raised to 0.4s.
		float movementScaler = Vector2.Distance(cameraController.transform.position, marker.transform.position)/4f;
		float moveDuration = playLevelPositionTween.duration * movementScaler;
		moveDuration = Mathf.Max(0.4f, moveDuration);
		cameraController.transform.TweenPosition(marker.planet.transform.position.SetZ(cameraController.transform.position.z), moveDuration, playLevelPositionTween.easeType);
		
		yield return new WaitForSeconds(moveDuration);
		
		tk2dTextMesh label = marker.visuals.label;
		label.TweenAlpha(0f, 1f, GoEaseType.SineOut);
		label.TweenAlpha2(0f, 1f, GoEaseType.SineOut);
		
		// manageFoV is turned off so the controller stops driving the field of view once the
		// transition starts.
		cameraController.manageFoV = false;
		
		LevelData levelData = Globals.instance.GetLevelDataByID(marker.LevelID);
		
		// The level is started only from the transition card's callback, after its animation.
		TransitionCard.LevelSelectToLevel(levelData, cameraController.cam, delegate() {
			GameController.PlayLevel(levelData);
		});
		
		SceneAudio.instance.FadeOut(true);
		yield return new WaitForSeconds(1f);
	}
	
	private float __lastTap;
	const float SECRET_TAPPING_THRESHOLD = 0.5f;
	
	public void DoNothingInParticular()
	{
		// Two calls within 0.5s of each other load the test scene. Every call records its time, so
		// the counting starts again after each tap.
		if (Time.time - __lastTap < SECRET_TAPPING_THRESHOLD)
		{
			if (Analytics.gua != null)
			{
				Analytics.gua.sendEventHit("Secret", "Cat", null);
			}

			SceneManager.LoadScene(Scenes.TESTREASSEMBLER);
		}
		
		// Updated even right after the load call above.
		__lastTap = Time.time;
	}
	
	public void LoadCredits ()
	{
		// A null target skips the zoom, so the credits load after the fade and the transition
		// card.
		StartCoroutine(_ZoomToTargetSequence(null, delegate() {
			CreditsController.Load(false);
		} ));
	}
	
	private void AndroidBackButton()
	{
		// Escape closes settings when they are open and otherwise asks QuitUtil to quit.
		if(Input.GetKeyDown(KeyCode.Escape)) 
		{			
			if(SettingsScreen.isOpen)
			{
				SettingsScreen.TryClose();
			}				
			else
			{		
				QuitUtil.TryQuit();
			}
		}
	}

	#region ar
	
	/// <summary>
	/// True while the enter button pulses. ClickARMode clears it, and a pulse already in progress
	/// finishes first.
	/// </summary>
	private bool arAttractLoop = false;
	public SuperSimpleTweenSettings arButtonScaleUpTween;
	public float arButtonScaleUpWait;
	public SuperSimpleTweenSettings arButtonScaleDownTween;
	public float arButtonScaleDownWait;
	public LevelSelectPlanet ARPlanet;
	public GameObject ARButtonContainer;
	public GameObject AREnterButton;
	public GameObject ARCloseButton;
	
	public GameObject ARButton_Label_AR;
	public GameObject ARButton_Label_RA;
	
	public float arButtonInitialDelay = 1f;
	public float arButtonScale = 1.3f;
	
	private bool inARworld;
	
	public void InitARButtons ()
	{
		ARCloseButton.FadeOutSprites(0f, GoEaseType.ExpoOut);
		
		// Spanish, French, Italian and Portuguese get the RA label object, and every other
		// language gets the AR one.
		var arLanguage = false;
		if (
			(LocalizationManager.CurrentLanguage == SystemLanguage.Spanish) ||
			(LocalizationManager.CurrentLanguage == SystemLanguage.French) ||
			(LocalizationManager.CurrentLanguage == SystemLanguage.Italian) ||
			(LocalizationManager.CurrentLanguage == SystemLanguage.Portuguese)
		) {
			arLanguage = true;
		}
		ARButton_Label_AR.SetActive(!arLanguage);
		ARButton_Label_RA.SetActive(arLanguage);
		
		// The attract pulse plays only until the player first enters AR.
		if (!GameModel.instance.HasVisitedAR) {
			arAttractLoop = true;
			StartCoroutine(ARButton_Loop());
		}
	}
	
	private IEnumerator ARButton_Loop () {
		// Waits one second, then until the UI camera is on, then the configured initial delay.
		yield return new WaitForSeconds(1f);
		while (!uiCamera.enabled)
			yield return null;
		yield return new WaitForSeconds(arButtonInitialDelay);
		while (arAttractLoop) {
			// Pauses the pulsing while input is off or the button is inactive.
			while(!uiCamera.enabled || !AREnterButton.activeInHierarchy)
				yield return null;
			
			AREnterButton.transform.TweenLocalScale(arButtonScale, arButtonScaleUpTween.duration, arButtonScaleUpTween.easeType);
			yield return new WaitForSeconds(arButtonScaleUpTween.duration + arButtonScaleUpWait);
			AREnterButton.transform.TweenLocalScale(1f, arButtonScaleDownTween.duration, arButtonScaleDownTween.easeType);
			yield return new WaitForSeconds(arButtonScaleDownTween.duration + arButtonScaleDownWait);
		}
		yield break;
	}
	
	private void ShowHideARButtons() {
		// these tweens currently scale from 1->1.3->1, so we need to use a number for this that's longer than that...
		float duration = 1f;
		// Only the button that matches the current AR state is faded, and the other one is left
		// alone.
		GameObject obj = (inARworld ? ARCloseButton : AREnterButton);
		
		if (uiCamera.enabled) {
			obj.FadeInSprites(duration, GoEaseType.SineInOut);
		} else {
			obj.FadeOutSprites(duration * .5f, GoEaseType.ExpoOut);
		}
	}

	/// <summary>
	/// Static, so the camera position saved on entering AR outlives this instance. ExitARSequence
	/// tweens back to it.
	/// </summary>
	private static Vector3 enterARpos;

	public void ClickARMode ()
	{
		// Entering again while already in AR does nothing.
		if (inARworld)
			return;
		if (!GameModel.instance.HasVisitedAR) {
			GameModel.instance.HasVisitedAR = true;
		}
		arAttractLoop = false;
		inARworld = true;
		// Saved before the zoom so leaving AR can return to this spot.
		enterARpos = cameraController.xform.position;
		StartCoroutine(GotoARSequence());
	}
	
	private IEnumerator GotoARSequence ()
	{
		AREnterButton.FadeOutSprites(0.5f, GoEaseType.ExpoOut);
		AllowInput(false);
		
		cameraController.ResetThrow();
		// The zoom turns input back on at its end. Because inARworld is already true, AllowInput
		// then fades in the close button, not the enter one.
		yield return StartCoroutine(_ZoomToPlanetSequence(ARPlanet));
		
		ARCloseButton.FadeInSprites(1f, GoEaseType.ExpoOut);
	}
	
	public void CloseARMode ()
	{
		// Does nothing outside AR, which keeps the entry position from being reused twice.
		if (!inARworld)
			return;
		
		inARworld = false;
		cameraController.ResetThrow();
		StartCoroutine(ExitARSequence());
	}
	
	private IEnumerator ExitARSequence ()
	{
		ARCloseButton.FadeOutSprites(0.5f, GoEaseType.ExpoOut);
		AllowInput(false);
		// Input comes back only after the one-second return tween, then the enter button fades in.
		cameraController.xform.TweenPosition(enterARpos, 1f, GoEaseType.SineInOut);
		yield return new WaitForSeconds(1f);
		AllowInput(true);
		AREnterButton.FadeInSprites(1f, GoEaseType.ExpoOut);
	}

	
	#endregion
}
