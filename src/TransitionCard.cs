/*
 * Runs a full-screen card transition between scenes and reuses one card across all of them. Each
 * static entry point takes the cached card from GetTransition, sets the slide direction, the
 * camera to pan, the center labels and the scene-load callback, and then starts
 * TransitionSequence. That coroutine slides the card over the screen, optionally slides the center
 * label from the current level to the next one, calls sceneLoadFunc, unloads unused assets, slides
 * the card off and returns the card to the cache. While the card moves, a pan camera can be
 * tweened in the same direction so the scene appears to scroll with it. Other code can follow the
 * progress through the static isRunning and transitionStartReady flags and can choose the
 * slide-out camera through nextPanCamera.
 */
using UnityEngine;
using System.Collections;
using System;

public class TransitionCard : MonoBehaviour
{
	/// <summary>
	/// Set to false when a sequence starts and set to true once the new scene is loaded and unused
	/// assets are unloaded, which happens just before the slide-out and any AR delay.
	/// </summary>
	public static bool transitionStartReady = false;
	/// <summary>
	/// Camera that the next slide-out will pan to, chosen ahead of time by other code.
	/// SelectNextPanCamera reads it first, and SlideOut clears it whether or not it was used.
	/// </summary>
	public static Camera nextPanCamera = null;

	/// <summary>
	/// Up starts at 1, so Down, Left and Right are 2, 3 and 4. SetDirection treats Left and Right
	/// as horizontal, and Down and Left as the negative direction.
	/// </summary>
	public enum Dir
	{
		Up = 1,
		Down,
		Left,
		Right
	}

	public SimpleQuad background;
	public SimpleQuad shadingOverlay;

	public CircleFader circleFade;

	public Transform card;
	public Transform centerContent;
	public tk2dTextMesh centerText;
	public tk2dTextMesh nextCenterText;
	public tk2dTextMesh centerTextAlt;
	public tk2dTextMesh nextCenterTextAlt;

	public tk2dSprite leftShadow;
	public tk2dSprite rightShadow;
	public tk2dSprite topShadow;
	public tk2dSprite bottomShadow;

	public Action sceneLoadFunc;

	public Camera panCamera;
	public Camera transitionCamera;

	public TatSound transitionInSFX;
	public TatSound transitionOutSFX;
	public TatSound transitionAdvanceSFX;

	public TatSound transitionUpSFX;
	public TatSound transitionDownSFX;

	/// <summary>
	/// Added to the screen width and height when the background is sized and when the card's
	/// off-screen position is worked out. The shadows sit half of this padding beyond the screen
	/// edge.
	/// </summary>
	public float sizePadding = 4;
	public float panOffset = 4f;
	/// <summary>
	/// The duration of each tween is multiplied by durationScaler when it is used, so the entry
	/// points that use 0.5 run these 3-second slides in 1.5 seconds.
	/// </summary>
	public SuperSimpleTweenSettings slideInTween = new SuperSimpleTweenSettings (3f, GoEaseType.SineInOut);
	public SuperSimpleTweenSettings slideOutTween = new SuperSimpleTweenSettings (3f, GoEaseType.SineInOut);
	public SuperSimpleTweenSettings centerSwitchTween = new SuperSimpleTweenSettings (1f, GoEaseType.SineInOut);

	/// <summary>
	/// Fraction of the screen width (or height, for the Y scaler) that the pan camera travels. With
	/// a screen 20 units wide and 0.9, the camera moves 18 units while the card moves 28.
	/// </summary>
	public float cameraPanMoveScaler = 0.9f;
	public float cameraPanMoveYScaler = 0.9f;

	/// <summary>
	/// These four values are set by SetDirection, or by SetPanCamera for slideCamera, before each
	/// sequence starts. Resize, SlideIn and SlideOut all read them.
	/// </summary>
	private bool horizontal = true;
	private float circleVisibleRadius;
	/// <summary>
	/// Sign (+1 or -1) of the off-screen offset for the slide-in and the slide-out. They differ
	/// only when reverseOutro is used, in which case the card leaves on the side it came in from.
	/// </summary>
	private float directionScalerIn = 1f;
	private float directionScalerOut = 1f;
	private bool slideCamera = true;

	public float durationScaler = 1f;

	/// <summary>
	/// Single-slot cache of the card instance. Only ReturnTransition writes to it, so a card
	/// created by GetTransition is stored here only after its first sequence ends or after Preload.
	/// </summary>
	private static TransitionCard cachedTransition = null;

	/// <summary>
	/// World-space rectangle that transitionCamera sees on the z = 0 plane, computed by Resize at
	/// the start of each sequence.
	/// </summary>
	private Rect cameraScreenRect;

	/// <summary>
	/// True when the center label should not slide to a next label, either because there is no next
	/// label or because the center is hidden.
	/// </summary>
	private bool skipCenterSlide;

	private void Awake ()
	{
		// Stores the radius set on the fader so that ShowCenter can restore it after hiding the
		// center with a radius of 0.
		circleVisibleRadius = circleFade.Radius;
	}

	/// <summary>
	/// Creates or fetches the card now and puts it straight back in the cache with its camera
	/// turned off, so later calls to GetTransition reuse it.
	/// </summary>
	public static void Preload ()
	{
		TransitionCard card = GetTransition ();
		ReturnTransition (card);
	}

	/// <summary>
	/// Returns the cached card, or instantiates the prefab if nothing has been cached yet. In both
	/// cases it resets the card for a new use: the x and y of the camera and the card go back to 0
	/// (z is kept), durationScaler goes back to 1 and sceneLoadFunc is cleared.
	/// </summary>
	public static TransitionCard GetTransition ()
	{
		TransitionCard card = cachedTransition;

		if (cachedTransition == null) {
			GameObject go = Instantiate (Globals.instance.transitionCardPrefab);
			card = go.GetComponent<TransitionCard> ();
			// Keeps the card alive through the scene load that its own sceneLoadFunc starts, so
			// the sequence can carry on to the slide-out.
			DontDestroyOnLoad (go);
		}

		card.transitionCamera.enabled = true;
		Vector3 localPos = card.transitionCamera.transform.localPosition;
		localPos.x = localPos.y = 0;
		card.transitionCamera.transform.localPosition = localPos;

		localPos = card.card.transform.localPosition;
		localPos.x = localPos.y = 0;
		card.card.transform.localPosition = localPos;

		card.durationScaler = 1f;
		card.sceneLoadFunc = null;

		return card;
	}

	public static void ReturnTransition (TransitionCard card)
	{
		cachedTransition = card;
		card.transitionCamera.enabled = false;
	}

	private void StartTransition ()
	{
		StartCoroutine (TransitionSequence ());
	}

	public static bool isRunning = false;
	/// <summary>
	/// Order of the sequence: resize to the current screen, slide in, optional label slide, load
	/// the scene, one frame, unload unused assets, two frames, optional AR wait, slide out, return
	/// to the cache. Every step must finish before the next one starts, because the scene load must
	/// happen only while the card covers the screen.
	/// </summary>
	private IEnumerator TransitionSequence ()
	{
		isRunning = true;

		transitionStartReady = false;

		// Must run after SetDirection, because the choice of shadows depends on horizontal.
		// SlideIn and SlideOut rely on the cameraScreenRect it computes.
		Resize ();

		// Puts the center content back to its start so the label slide always begins from the
		// current-level label.
		centerContent.localPosition = Vector3.zero;

		transitionCamera.enabled = true;
		yield return StartCoroutine (SlideIn ());

		if (!skipCenterSlide) {
			// The content moves to the mirror of the next label's local x. For example, if
			// nextCenterText sits at x = 3 inside centerContent, the content moves to x = -3 and
			// the next label ends up at the center.
			Vector3 slidePos = nextCenterText.transform.localPosition;
			slidePos.x = -slidePos.x;
			var tween = centerContent.TweenLocalPosition (slidePos, centerSwitchTween.duration * durationScaler, centerSwitchTween.easeType).DontKillOnLoad ();

			this.SFXTrigger (transitionAdvanceSFX);

			// The scene is not loaded until the label slide has finished.
			while (tween.state == GoTweenState.Running) {
				yield return null;
			}
		}

		// Called once, while the card fully covers the screen. If it is null, only an error is
		// logged and the card still slides out.
		if (sceneLoadFunc != null) {
			sceneLoadFunc ();
		} else {
			Debug.LogError ("transition has no switch function");
		}

		// Waits one frame before unloading unused assets.
		yield return null;
		yield return Resources.UnloadUnusedAssets ();
		
		//Let the game run for 2 frames to give time to unload the scene.
		yield return null;
		yield return null;

		// Set before the AR wait, so code watching this flag can start even while the card is
		// still held on screen.
		transitionStartReady = true;
		// In AR mode, if no AR video frame has been rendered yet, the card waits on screen for up
		// to one second of unscaled time and stops waiting as soon as a frame is rendered.
		if (ARModeHack) {
			Debug.Log ("no AR video. delaying transition slightly.");
			float startTime = Time.unscaledTime;
			while (ARModeHack && (Time.unscaledTime - startTime) < 1f) {
				yield return null;
			}
		}
		yield return StartCoroutine (SlideOut ());

		isRunning = false;

		// The card returns itself to the cache only after the slide-out ends, which also turns off
		// its camera.
		ReturnTransition (this);
	}

	/// <summary>
	/// True only when a GameController with an AR controller exists and the AR video has not
	/// rendered a frame yet.
	/// </summary>
	public bool ARModeHack {
		get {
			if (GameController.instance != null && GameController.instance.arController != null && !UnityEngine.XR.iOS.UnityARVideo.hasRenderedFrame) {
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Places the card one screen plus the padding off-screen on the entry side and tweens it to 0.
	/// At the same time it pans the camera by a fraction of the screen in the same direction, and
	/// it finishes when the card's tween does.
	/// </summary>
	private IEnumerator SlideIn ()
	{
		var updateType = GoUpdateType.Normal;

		// Stops any tweens already moving the camera so the pan starts from where the camera is
		// now.
		LockCamera (panCamera);

		if (panCamera != null) {
			var camCon = panCamera.GetComponent<CameraController> ();
			// Turns off the camera's CameraController, and its DrunkMovement if there is one,
			// before the pan tween is added.
			camCon.enabled = false;
			var drunk = camCon.GetComponent<DrunkMovement> ();
			if (drunk != null) {
				drunk.enabled = false;
			}
		}

		// When time is paused or AR mode is on, the tweens use GoUpdateType.Unity; otherwise they
		// use Normal.
		if (Time.timeScale <= 0f || ARController.IsARMode) {
			updateType = GoUpdateType.Unity;
		}
		GoTween cardTween = null;
		if (horizontal) {
			// With a screen 20 wide, sizePadding 4 and panOffset 4, the card starts at x = 28 (or
			// -28 when the scaler is -1) and tweens to 0.
			card.SetLocalX ((cameraScreenRect.width + sizePadding + panOffset) * directionScalerIn);
			cardTween = card.TweenLocalXPosition (0, slideInTween.duration * durationScaler, slideInTween.easeType, null, updateType);
			cardTween.DontKillOnLoad ();
		} else {
			card.SetLocalY ((cameraScreenRect.height + sizePadding + panOffset) * directionScalerIn);
			cardTween = card.TweenLocalYPosition (0, slideInTween.duration * durationScaler, slideInTween.easeType, null, updateType);
			cardTween.DontKillOnLoad ();
		}

		// The camera pans only if a camera was given. For a horizontal slide it moves by width ×
		// cameraPanMoveScaler × sign, for example 20 × 0.9 = 18 units.
		if (slideCamera && panCamera != null) {
			Go.killAllTweensWithTarget (panCamera.transform);
			if (horizontal) {
				var newPos = panCamera.transform.position.AddX (cameraScreenRect.width * cameraPanMoveScaler * directionScalerIn);
				panCamera.transform.TweenXPosition (newPos.x, slideInTween.duration * durationScaler, slideInTween.easeType, null, updateType).DontKillOnLoad ();
			} else {
				var newPos = panCamera.transform.position.AddY (cameraScreenRect.height * cameraPanMoveYScaler * directionScalerIn);
				panCamera.transform.TweenYPosition (newPos.y, slideInTween.duration * durationScaler, slideInTween.easeType, null, updateType).DontKillOnLoad ();
			}
		}

		// Horizontal slides play the in sound and vertical slides play the down sound, whichever
		// way the card is moving.
		this.SFXTrigger (horizontal ? transitionInSFX : transitionDownSFX);

		// Only the card tween is awaited. The camera tween uses the same duration and easing.
		while (cardTween.state == GoTweenState.Running) {
			yield return null;
		}
	}

	/// <summary>
	/// Tweens the card from 0 to the opposite side, -(width + padding + offset) ×
	/// directionScalerOut. For Right, the card leaves toward -28 and keeps the motion it entered
	/// with. With reverseOutro the sign flips and the card leaves the way it came.
	/// </summary>
	private IEnumerator SlideOut ()
	{
		var updateType = GoUpdateType.Normal;
		if (ARController.IsARMode) {
			// In AR mode the slide-out tweens use LateUpdate.
			updateType = GoUpdateType.LateUpdate;
		}
		// Clears any tweens still acting on the card before the exit tween is added.
		Go.killAllTweensWithTarget (card);

		GoTween cardTween = null;
		if (horizontal) {
			cardTween = card.TweenLocalXPosition (-(cameraScreenRect.width + sizePadding + panOffset) * directionScalerOut, slideOutTween.duration * durationScaler, slideOutTween.easeType, null, updateType);
			cardTween.DontKillOnLoad ();
		} else {
			cardTween = card.TweenLocalYPosition (-(cameraScreenRect.height + sizePadding + panOffset) * directionScalerOut, slideOutTween.duration * durationScaler, slideOutTween.easeType, null, updateType);
			cardTween.DontKillOnLoad ();
		}

		if (slideCamera) {
			// Picks the camera to pan now, after the scene load, instead of keeping the one used
			// for the slide-in.
			SelectNextPanCamera ();

			LockCamera (panCamera);

			// The camera is moved back by the pan distance and then tweened to where it was, so
			// the new scene scrolls in behind the card. With a screen 20 wide, it starts 18 units
			// back.
			if (panCamera != null) {
				var targetPos = panCamera.transform.position;
				Vector3 pos;
				if (horizontal) {
					pos = targetPos.AddX (-cameraScreenRect.width * cameraPanMoveScaler * directionScalerOut);
					panCamera.transform.position = pos;
					panCamera.transform.TweenXPosition (targetPos.x, slideOutTween.duration * durationScaler, slideOutTween.easeType, null, updateType).DontKillOnLoad ();
				} else {
					pos = targetPos.AddY (-cameraScreenRect.height * cameraPanMoveYScaler * directionScalerOut);
					panCamera.transform.position = pos;
					panCamera.transform.TweenYPosition (targetPos.y, slideOutTween.duration * durationScaler, slideOutTween.easeType, null, updateType).DontKillOnLoad ();
				}
			}
		}

		// Cleared even when no camera slides, so a choice made for this transition does not carry
		// over to the next one.
		nextPanCamera = null;

		this.SFXTrigger (horizontal ? transitionOutSFX : transitionUpSFX);

		while (cardTween.state == GoTweenState.Running) {
			yield return null;
		}

		// UnlockCamera only checks for null and does nothing else.
		UnlockCamera (panCamera);
	}

	/// <summary>
	/// Stops every tween on the camera's transform. It does nothing when there is no camera.
	/// </summary>
	private void LockCamera (Camera cam)
	{
		if (cam == null) {
			return;
		}

		Go.killAllTweensWithTarget (cam.transform);
	}

	private void UnlockCamera (Camera cam)
	{
		if (cam == null) {
			return;
		}
	}

	/// <summary>
	/// Finds the depth of the z = 0 plane in front of transitionCamera and turns the viewport
	/// corners (0,0) and (1,1) at that depth into a world rectangle. It sizes the background and
	/// overlay to that rectangle plus the padding and shows only the pair of shadows on the card's
	/// leading and trailing edges. For example, with width 20 and padding 4, the background is 24
	/// wide and the side shadows sit at x = ±12.
	/// </summary>
	private void Resize ()
	{
		// The viewport z of a point at the camera's x and y but at z = 0 is the depth used for
		// both corner conversions.
		float distance = transitionCamera.WorldToViewportPoint (transitionCamera.transform.position.SetZ (0f)).z;
		var from = transitionCamera.ViewportToWorldPoint (new Vector3 (0, 0, distance));
		var to = transitionCamera.ViewportToWorldPoint (new Vector3 (1, 1, distance));

		cameraScreenRect = Rect.MinMaxRect (from.x, from.y, to.x, to.y);

		var size = new Vector2 (cameraScreenRect.width + sizePadding, cameraScreenRect.height + sizePadding);
		background.Scale = size;
		shadingOverlay.Scale = size;

		if (horizontal) {
			leftShadow.gameObject.SetActive (true);
			rightShadow.gameObject.SetActive (true);

			topShadow.gameObject.SetActive (false);
			bottomShadow.gameObject.SetActive (false);

			leftShadow.transform.SetLocalX ((cameraScreenRect.width * -0.5f) - (sizePadding * 0.5f));
			rightShadow.transform.SetLocalX ((cameraScreenRect.width * 0.5f) + (sizePadding * 0.5f));
		} else {
			leftShadow.gameObject.SetActive (false);
			rightShadow.gameObject.SetActive (false);

			topShadow.gameObject.SetActive (true);
			bottomShadow.gameObject.SetActive (true);

			topShadow.transform.SetLocalY ((cameraScreenRect.height * 0.5f) + (sizePadding * 0.5f));
			bottomShadow.transform.SetLocalY ((cameraScreenRect.height * -0.5f) - (sizePadding * 0.5f));
		}
	}

	/// <summary>
	/// Chooses the camera in this order: a pending nextPanCamera (used once), then the level select
	/// camera, then the game camera, and otherwise none.
	/// </summary>
	private void SelectNextPanCamera ()
	{
		if (nextPanCamera != null) {
			panCamera = nextPanCamera;

			nextPanCamera = null;
		} else if (LevelSelectController.instance != null) {
			panCamera = LevelSelectController.instance.cameraController.cam;
		} else if (GameController.instance != null) {
			panCamera = GameController.instance.gameCamera;
		} else {
			panCamera = null;
		}
	}

	/// <summary>
	/// Shows either the alternate-font pair of labels or the normal pair and writes the from and to
	/// texts. ShowCenter(true) must run before skipCenterSlide is set, because it clears that flag.
	/// An empty or null toLevel then turns the label slide off.
	/// </summary>
	public void SetLevelNumbers (string fromLevel, string toLevel = "", bool useAltFont = false)
	{
		centerTextAlt.GetComponent<MeshRenderer> ().enabled = useAltFont;
		nextCenterTextAlt.GetComponent<MeshRenderer> ().enabled = useAltFont;
		centerText.GetComponent<MeshRenderer> ().enabled = !useAltFont;
		nextCenterText.GetComponent<MeshRenderer> ().enabled = !useAltFont;

		var fromText = useAltFont ? centerTextAlt : centerText;
		var toText = useAltFont ? nextCenterTextAlt : nextCenterText;

		fromText.text = fromLevel;
		toText.text = toLevel;

		ShowCenter (true);

		if (string.IsNullOrEmpty (toLevel)) {
			skipCenterSlide = true;
		} else {
			skipCenterSlide = false;
		}
	}

	/// <summary>
	/// Hiding shrinks the circle fader to radius 0 and also skips the label slide. Showing restores
	/// the radius saved in Awake.
	/// </summary>
	public void ShowCenter (bool val)
	{
		circleFade.Radius = val ? circleVisibleRadius : 0f;
		skipCenterSlide = !val;
	}

	/// <summary>
	/// Right makes the card enter from the right, pan the camera in the same direction and slide
	/// the label from this level's name to the next one.
	/// </summary>
	public static void LevelToLevel (LevelData levelData, Camera panCam, Action completeFunc)
	{
		var card = GetTransition ();
		card.SetDirection (TransitionCard.Dir.Right);
		card.SetPanCamera (panCam);
		card.SetLevelNumbers (levelData.displayName, levelData.NextLevelDisplayName, ShouldUseAlt (levelData));
		card.sceneLoadFunc = completeFunc;
		card.StartTransition ();
	}

	/// <summary>
	/// Down gives a sign of -1, so the card enters from below. A null level shows an empty label,
	/// and there is no label slide.
	/// </summary>
	public static void LevelSelectToLevel (LevelData level, Camera panCam, Action completeFunc)
	{
		var card = GetTransition ();
		card.SetDirection (TransitionCard.Dir.Down);
		card.SetPanCamera (panCam);
		card.SetLevelNumbers (level != null ? level.displayName : string.Empty, string.Empty, ShouldUseAlt (level));
		card.sceneLoadFunc = completeFunc;
		card.StartTransition ();
	}

	/// <summary>
	/// Up with reverseOutro makes the card enter from above (+y) and leave back upward, because
	/// directionScalerOut becomes -1 and the exit target becomes +(height + padding + offset).
	/// </summary>
	public static void RestartLevel (LevelData currentLevel, Camera panCamera, Action sceneLoadFunc)
	{
		var card = GetTransition ();
		card.SetDirection (TransitionCard.Dir.Up, true);
		card.SetPanCamera (panCamera);
		card.SetLevelNumbers (currentLevel != null ? currentLevel.displayName : string.Empty, string.Empty, ShouldUseAlt (currentLevel));
		card.sceneLoadFunc = sceneLoadFunc;
		card.StartTransition ();
	}

	/// <summary>
	/// Up without reverseOutro makes the card enter from above and leave downward. With no level
	/// the center is hidden.
	/// </summary>
	public static void ExitLevel (LevelData levelData, Camera panCamera, Action sceneLoadFunc)
	{
		var card = GetTransition ();
		card.SetDirection (TransitionCard.Dir.Up, false);
		card.SetPanCamera (panCamera);
		if (levelData != null) {
			card.SetLevelNumbers (levelData.displayName, string.Empty, ShouldUseAlt (levelData));
		} else {
			card.ShowCenter (false);
		}
		card.sceneLoadFunc = sceneLoadFunc;
		card.StartTransition ();
	}

	/// <summary>
	/// Gives true only for Bonus levels whose planet realName does not start with "AR". A null
	/// level gives false.
	/// </summary>
	public static bool ShouldUseAlt (LevelData levelData) 
	{
		return levelData != null && levelData.type == LevelData.LevelType.Bonus && !Globals.instance.GetPlanetByID (levelData.planetID).realName.StartsWith ("AR");
	}

	/// <summary>
	/// Up slide with no camera pan and no center, at half duration (1.5 seconds with the default
	/// tweens).
	/// </summary>
	public static void Basic (Action sceneLoadFunc)
	{
		var card = GetTransition ();
		card.SetDirection (TransitionCard.Dir.Up);
		card.SetPanCamera (null);
		card.ShowCenter (false);
		card.durationScaler = 0.5f;
		card.sceneLoadFunc = sceneLoadFunc;
		card.StartTransition ();
	}

	/// <summary>
	/// Same as Basic but with a chosen direction, an optional camera and an optional reversed exit.
	/// </summary>
	public static void BasicDirection (TransitionCard.Dir dir, Camera cam, Action sceneLoadFunc, bool reverseOutro = false)
	{
		var card = GetTransition ();
		card.SetDirection (dir, reverseOutro);
		card.SetPanCamera (cam);
		card.ShowCenter (false);
		card.durationScaler = 0.5f;
		card.sceneLoadFunc = sceneLoadFunc;
		card.StartTransition ();
	}

	/// <summary>
	/// Right gives a horizontal slide with +1, Left horizontal with -1, Up vertical with +1 and
	/// Down vertical with -1. reverseOutro flips only the exit sign.
	/// </summary>
	private void SetDirection (TransitionCard.Dir dir, bool reverseOutro = false)
	{
		horizontal = dir == TransitionCard.Dir.Left || dir == TransitionCard.Dir.Right;
		directionScalerIn = directionScalerOut = dir == TransitionCard.Dir.Down || dir == TransitionCard.Dir.Left ? -1f : 1f;
		if (reverseOutro) {
			directionScalerOut *= -1f;
		}
	}

	/// <summary>
	/// Slide-in pans the camera only when one is given. Slide-out uses the same flag but picks its
	/// own camera through SelectNextPanCamera.
	/// </summary>
	private void SetPanCamera (Camera cam)
	{
		slideCamera = cam != null;
		this.panCamera = cam;
	}

	/// <summary>
	/// These editor menu entries set the direction and run the sequence on this card, without
	/// labels and without a scene-load callback.
	/// </summary>
	[ContextMenu ("Test Mode Horizontal")]
	void TestMode ()
	{
		horizontal = true;
		directionScalerIn = directionScalerOut = 1f;
		StartCoroutine (_TestSeq ());
	}
	
	[ContextMenu ("Test Mode Horizontal Flipped")]
	void TestMode2 ()
	{
		horizontal = true;
		directionScalerIn = directionScalerOut = -1f;
		StartCoroutine (_TestSeq ());
	}
	
	[ContextMenu ("Test Mode Vertical")]
	void TestMode3 ()
	{
		horizontal = false;
		directionScalerIn = directionScalerOut = 1f;
		StartCoroutine (_TestSeq ());
	}
	
	[ContextMenu ("Test Mode Vertical Flipped")]
	void TestMode4 ()
	{
		horizontal = false;
		directionScalerIn = directionScalerOut = -1f;
		StartCoroutine (_TestSeq ());
	}

	[ContextMenu ("Toggle Slide Camera")]
	void TestMode5 ()
	{
		slideCamera = !slideCamera;

		Debug.Log ("slide camera: " + slideCamera);
	}
	
	/// <summary>
	/// Runs the sequence directly after one second, without going through GetTransition. The card
	/// still returns itself to the cache when the sequence ends.
	/// </summary>
	IEnumerator _TestSeq ()
	{
		yield return new WaitForSeconds (1f);
		
		StartCoroutine (TransitionSequence ());
	}
}
