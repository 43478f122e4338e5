/*
 * Drives the undo button: show/hide and press/release tweens, three segment indicators following
 * the split count, and a highlight mode that pulses, shakes and rumbles. On desktop it deactivates
 * in Awake, and Show, TutorialIntro and OnTapAnywhere return early. UpdateSegments runs in Update
 * and FixedUpdate, showing or hiding one UndoButtonSegment at a time until the shown count matches
 * the splits. A click calls TryUnsplit on splitManager's input.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UndoButton : MonoBehaviour {
	public SplitManager splitManager;
	public tk2dBaseSprite sprite;
	public UndoButtonSegment segmentOne;
	public UndoButtonSegment segmentTwo;
	public UndoButtonSegment segmentThree;

	public TweenData pressTween;	
	public TweenData releaseTween;

	public TweenData showTween;
	public TweenData hideTween;
	[System.NonSerialized]
	public bool isShowing;

	[System.NonSerialized]
	public Transform xform;
	[System.NonSerialized]
	public Vector3 origLocalPos;

	Collider2D _collider;

	bool isDesktop;
	bool disabled;

	/// <summary>
	/// Segments currently shown, 0 to 3; those with index below this value are shown.
	/// </summary>
	int showingSegments;

	public TweenSettings firstSegmentShowTween;
	public TweenSettings segmentShowTween;
	public TweenSettings segmentHideTween;

	public TweenSettings segmentBGShowTween;
	public TweenSettings segmentBGHideTween;

	public SuperSimpleTweenSettings tutorialIntroTween;

	bool didOverslideImpact;

	public float highlightDuration = 0.5f;
	public Color highlightColor = Color.red;

	public float highlightTime;
	public SineWaveSettings highlightSineWave;
	float highlightStartTime;

	public TweenData highlightTween;
	TatInstance rumbleSound;
	public Vector3 pushPos;

	public AnimationCurve rumbleCurve;

	public float segmentShakeMagnitude = 1f;
	public float segmentShakeFalloff = 0.3f;

	public float highlightVal;
	public float rumbleEaseTime = 0.5f;

	public float highlightValScaler = 0.2f;
	void Awake() {
		xform = transform;

		_collider = GetComponent<Collider2D>();

		// Starts hidden instantly, so no hide animation plays when the scene loads.
		hideTween.RunInstantly();
		isShowing = false;
		if (PlatformDetector.IsDesktop()) {
			isDesktop = true;
			gameObject.SetActive(false);
		}
	}

	// Use this for initialization
	void Start () {
		// Rest position: Highlight pushes away from it by pushPos and OnStopHighlight returns to
		// it.
		origLocalPos = xform.localPosition;
	}

	public bool Disabled {
		get { return disabled; }
		set { disabled = value; }
	}

	void Update() {
		UpdateHighlight();
		UpdateSegments();
	}

	void FixedUpdate() {
		UpdateSegments();
	}

	void UpdateSegments() {
		int numSplits = splitManager.NumSplits;
		// During an unsplit the split being removed is not counted, so its segment hides as the
		// animation plays: 2 splits while unsplitting shows 1.
		if (splitManager.animator.isUnsplitting) {
			numSplits--;
		}
		// Only three segments exist, so 5 splits still shows 3.
		numSplits = Mathf.Clamp(numSplits, 0, 3);
		if (numSplits != showingSegments) {
			// Shows go up by index and hides go down: 0 to 2 shows segments 0 then 1; 3 to 1 hides
			// segments 2 then 1.
			while (numSplits > showingSegments) {
				ShowSegment(GetSegment(showingSegments));
				showingSegments = showingSegments + 1;
			}

			while (numSplits < showingSegments) {
				showingSegments = showingSegments - 1;
				HideSegment(GetSegment(showingSegments));
			}
		}
	}

	/// <summary>
	/// Any index other than 1 or 2, negative ones included, returns segmentOne.
	/// </summary>
	UndoButtonSegment GetSegment(int segIndex) {
		UndoButtonSegment seg = segmentOne;
		if (segIndex == 1) {
			seg = segmentTwo;
		} else if (segIndex == 2) {
			seg = segmentThree;
		}

		return seg;
	}

	void ShowSegment(UndoButtonSegment seg) {
		seg.Show();
	}

	void HideSegment(UndoButtonSegment seg) {
		seg.Hide();
	}

	public void OnUpdateUnlockedSegment(UndoButtonSegment seg) {

	}

	public void OnSegmentLock(UndoButtonSegment seg) {
		
	}

	public void OnOverslide(float magnitude) {
		// Gives one medium impact per overslide; it rearms once the magnitude falls to 0.05 or
		// less.
		if (magnitude > 0.05f) {
			if (!didOverslideImpact) {
				didOverslideImpact = true;
				Haptics.Impact(TapticPlugin.ImpactFeedback.Medium);
			}
		} else {
			didOverslideImpact = false;
		}
	}

	public void Show(bool val) {
		if (isDesktop) {
			return;
		}
		if (disabled) {
			return;
		}
		// Desktop or disabled calls return before this, leaving isShowing unchanged.
		isShowing = val;

		// All four tweens are killed, so only the newly started one moves the button.
		pressTween.Kill();
		releaseTween.Kill();

		showTween.Kill();
		hideTween.Kill();

		if (val) {
			showTween.Run();
		} else {
			hideTween.Run();
		}
	}

	public void TutorialIntro() {
		if (isDesktop) {
			return;
		}
		gameObject.SetActive(true);

		// Snaps to hidden first, so the show tween always starts from the hidden pose.
		hideTween.RunInstantly();

		Show(true);
	}

	public void OnTapAnywhere() {
		if (isDesktop) {
			return;
		}
		if (disabled) {
			return;
		}
		StartCoroutine(TapAnywhereSequence());
	}

	IEnumerator TapAnywhereSequence() {
		pressTween.Run();
		float currTime = Time.unscaledTime;
		// Uses unscaled time, so the wait holds when timeScale is 0. Release starts at half the
		// press duration: a 0.2 s press releases after 0.1 s.
		while (Time.unscaledTime - currTime < pressTween.duration * 0.5f) {
			yield return null;
		}

		pressTween.Kill();
		releaseTween.Run();
	}

	public void Highlight() {
		// Nothing in this class lowers highlightTime except StopHighlight, so UpdateHighlight
		// keeps running until it is called.
		highlightTime = 999999f;
		highlightStartTime = Time.time;

		Go.killAllTweensWithTarget(xform);
		releaseTween.Kill();
		pressTween.Kill();
		highlightTween.Run();
		Go.to(xform, highlightTween.duration, Go.GetConfig.localPosition(origLocalPos + pushPos).setEaseType(highlightTween.easeType));

		Go.killAllTweensWithTarget(sprite);
		sprite.TweenColor(highlightColor, highlightTween.duration, highlightTween.easeType);
		// Kept so UpdateHighlight can feed the rumble parameter and OnStopHighlight can stop it.
		rumbleSound = AudioLibrary.sfx(AudioLibrary.instance.splitRumbleStart, 0f);

		highlightVal = 0f;

		tapticTime = 0f;
		Haptics.Notification(TapticPlugin.NotificationFeedback.Warning);
	}

	public void StopHighlight() {
		highlightTime = 0f;
		OnStopHighlight();
	}
	void OnStopHighlight() {
		Go.killAllTweensWithTarget(xform);
		pressTween.Kill();
		releaseTween.Run();
		Go.to(xform, releaseTween.duration, Go.GetConfig.localPosition(origLocalPos).setEaseType(releaseTween.easeType));

		Go.killAllTweensWithTarget(sprite);
		sprite.TweenColor(Color.white, 0.5f, GoEaseType.Linear);
		// Guard for StopHighlight being called without a running rumble.
		if (rumbleSound != null) {
			rumbleSound.Stop(Globals.instance.rtpcFadeoutDefault, false);
			rumbleSound = null;
		}
	}

	public void SetHighlightMagnitude(float val) {
		// Example: val 1 with highlightValScaler 0.2 stores 0.2.
		highlightVal = val * highlightValScaler;
	}
	float tapticTime;
	float lastOverslideTapticTime = -1f;
	public void UpdateHighlight() {
		if (highlightTime > 0f) {
			tapticTime -= Time.deltaTime;
			if (tapticTime < 0f) {
				tapticTime = 1f;
			}

			// Scale pulses uniformly with the sine value measured from the highlight start.
			float pulseVal = highlightSineWave.GetValue(Time.time - highlightStartTime);
			transform.localScale = new Vector3(pulseVal, pulseVal, pulseVal);

			// Clamped to 0–1, then shaped by rumbleCurve. The result drives camera shake, the
			// rumble sound parameter and all three segment shakes.
			float remapped = Mathf.Clamp01(highlightVal);
			remapped = rumbleCurve.Evaluate(remapped);


			GameController.instance.cameraController.shaker.Shake(remapped, 0.2f);
			// rumbleSound is set by Highlight, the only method in this class that raises
			// highlightTime above zero.
			rumbleSound.InputParameter01 = remapped;

			segmentOne.shaker.Shake(segmentShakeMagnitude * remapped, segmentShakeFalloff);

			segmentTwo.shaker.Shake(segmentShakeMagnitude * remapped, segmentShakeFalloff);

			segmentThree.shaker.Shake(segmentShakeMagnitude * remapped, segmentShakeFalloff);
		}
	}
	public void OnPressUndoButton() {
		// Press and release do nothing with no splits or while the button is hidden.
		if (splitManager.NumSplits == 0) {
			return;
		}
		if (!isShowing) {
			return;
		}
		GameController.instance.inputSystem.preventClick = true;
		releaseTween.Kill();
		pressTween.Run();

		this.SFXTrigger(AudioLibrary.instance.undoButtonPress);
	}
	public void OnReleaseUndoButton() {
		if (splitManager.NumSplits == 0) {
			return;
		}
		if (!isShowing) {
			return;
		}
		pressTween.Kill();
		releaseTween.Run();

		this.SFXTrigger(AudioLibrary.instance.undoButtonRelease);
	}
    void OnClickUndoButton() {
		splitManager.input.TryUnsplit(true);

	}
}
