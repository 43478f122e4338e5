/*
 * Shows the level's solution as animated lines once the player asks for a hint. The child
 * transforms are the markers, and each consecutive pair forms one cut. Start hooks Activate to the
 * shared hint button. It waits for the intro and then revealTime seconds, and then scales the
 * button in. Activate hides the button, sets running and starts HintSequence. HintSequence pauses
 * the critter tracker, moves the camera and undoes every split. It then draws one line per marker
 * pair and brings the button back after reappearDelay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LevelHint : MonoBehaviour {
	/// <summary>
	/// A line needs a start and an end marker, so at least two are required.
	/// </summary>
	public bool HasHint => cutMarkers.Count >= 2;

	List<Transform> cutMarkers = new List<Transform>();
	public int revealTime = 20;
	public float reappearDelay = 3f;

	private int activationCount = 0;

	public GameObject hintLinePrefab;
	public SuperSimpleTweenSettings lineTween;
	
	public SuperSimpleTweenSettings buttonShowTween = new SuperSimpleTweenSettings(1f, GoEaseType.BackOut);
	public SuperSimpleTweenSettings buttonHideTween = new SuperSimpleTweenSettings(1f, GoEaseType.BackIn);

	void Awake()
	{
		// Enumerating a Transform yields its direct children in hierarchy order, and that order
		// fixes the pairs (0,1), (2,3) and so on.
		foreach (Transform t in transform) {
			cutMarkers.Add(t);
		}
	}

	IEnumerator Start()
	{
		GameController.instance.hintButton.OnClick += Activate;

		while (GameController.instance.introSequenceRunning) {
			yield return null;
		}

		// The countdown starts only after the intro ends. WaitForSeconds uses scaled time.
		yield return new WaitForSeconds(revealTime);

		GameController.instance.hintButton.gameObject.SetActive(true);
		Go.killAllTweensWithTarget(GameController.instance.hintButton.transform);
		// The scale is read before it is zeroed, so the CommonButton's BaseScale can be set back
		// to it one frame later.
		Vector3 origButtonBaseScale = GameController.instance.hintButton.transform.localScale;
		GameController.instance.hintButton.gameObject.SetActive(true);
		GameController.instance.hintButton.transform.localScale = Vector3.zero;
		GameController.instance.hintButton.transform.TweenLocalScale(1f, buttonShowTween.duration, buttonShowTween.easeType);

		yield return null;

		GameController.instance.hintButton.GetComponent<CommonButton>().BaseScale = origButtonBaseScale;
	}

	public bool running;

	[ContextMenu("Activate")]
	public void Activate() {
		// The running flag blocks a second sequence until HintSequence clears it.
		if (running) {
			return;
		}

		if (!HasHint) {
			Debug.LogError("No markers!");
			return;
		}
		
		Go.killAllTweensWithTarget(GameController.instance.hintButton.transform);
		GameController.instance.hintButton.transform.TweenLocalScale( 0f, buttonHideTween.duration, buttonHideTween.easeType);

		GameController.instance.hintButton.enabled = false;

		running = true;
		
		// The count is reported before it is incremented, so the first use sends 0.
		AnalyticsTracker.OnUseHint(activationCount);

		StartCoroutine(HintSequence());

		activationCount++;
	}

	IEnumerator HintSequence() {
		//move camera to see all cut markers
		Vector3 firstCutPos = (cutMarkers[1].position + cutMarkers[0].position) * 0.5f;
		
		SetTrackerPaused(true);

		// The camera move runs at the same time as the unsplitting below. Its returned duration is
		// used to wait for whatever part of the move is still left.
		var moveDuration = MoveToHint(cutMarkers[0], cutMarkers[1], 1);

		var unsplitStartTime = Time.unscaledTime;

		SplitManager splitManager = GameController.instance.splitManager;

		// Splits are undone one at a time, and each undo waits for the split animator to go idle,
		// until no split remains.
		while (splitManager.CurrentSplit != null) {
			splitManager.Unsplit(1, true);
			while (splitManager.animator.IsBusy) {
				yield return null;
			}

			yield return null;
		}

		// For example, if the move takes 1s and unsplitting took 0.4s, the code waits a further
		// 0.6s.
		if (Time.unscaledTime - unsplitStartTime < moveDuration) {
			yield return new WaitForSeconds(moveDuration - (Time.unscaledTime - unsplitStartTime));
		}

		yield return new WaitForSeconds(0.3f);

		// With an odd marker count the last marker has no pair and is skipped.
		for (var i = 0; i + 1 < cutMarkers.Count; i += 2) {
			Transform cutStart = cutMarkers[i];
			Transform cutEnd = cutMarkers[i + 1];

			// The first pair's camera move was already started before the unsplitting.
			if (i > 0) {
				moveDuration = MoveToHint(cutStart, cutEnd, 1);
				yield return new WaitForSeconds(moveDuration + 0.3f);
			}

			CreateHintLine(cutStart, cutEnd);

			yield return new WaitForSeconds(lineTween.duration);
		}
		
		SetTrackerPaused(false);

		yield return new WaitForSeconds(reappearDelay);
		
		// The running flag is cleared before the button returns, so the next click is accepted.
		running = false;

		GameController.instance.hintButton.transform.TweenLocalScale(1f, buttonShowTween.duration, buttonShowTween.easeType);
		GameController.instance.hintButton.enabled = true;
	}

	void SetTrackerPaused(bool val) {
		GameController.instance.critterTracker.enabled = !val;
	}

	/// <summary>
	/// Returns the time the camera needs, which is 0 when both markers are already on screen.
	/// Otherwise it moves to their midpoint and tweens the field of view to minFoV over
	/// moveDuration.
	/// </summary>
	float MoveToHint(Transform start, Transform end, float moveDuration) {
		CameraController cameraController = GameController.instance.cameraController;

		bool shouldZoomOut = !cameraController.IsPointOnscreen(start.position, 0) ||
		                     !cameraController.IsPointOnscreen(end.position, 0);

		if (shouldZoomOut) {
			Vector3 midpoint = (start.position + end.position) * 0.5f;
			cameraController.Goto(midpoint, moveDuration);
			Go.to(cameraController.cam, moveDuration, new GoTweenConfig().floatProp("fieldOfView", cameraController.minFoV));
		}
		else {
			moveDuration = 0;
		}

		return moveDuration;
	}
	

	GameObject CreateHintLine(Transform start, Transform end) {
		//calculate rotation
		var rot = Quaternion.AngleAxis(((Vector2)(end.position - start.position)).VectorToDeg() - 90, Vector3.forward);

		var lineObj = Instantiate(hintLinePrefab, start.position, rot);
		var lineTransform = lineObj.transform;

		tk2dTiledSprite sprite = lineObj.GetComponent<tk2dTiledSprite>();
		var baseSpriteHeight = sprite.dimensions.y;
		var actualDist = Vector2.Distance(end.position, start.position);
		// The marker distance is turned into sprite units (divided by scaleY, times 100) and
		// rounded up to a whole number of tiles. For example, a distance of 2.3, scaleY 1 and a
		// base height of 64 give 230/64 = 3.59, which rounds to 4 tiles, so 256.
		var finalHeight = Mathf.Ceil(actualDist / sprite.scaleY * 100f / baseSpriteHeight) * baseSpriteHeight;

		var smesh = lineObj.GetComponent<SplittableMesh>();
		smesh.DynamicBounds = true;

		// Each tween update rebuilds the splittable mesh so it follows the changed size or alpha.
		void SplitRefresh(AbstractGoTween tween) {
			smesh.RefreshAdapter();
		}

		// The line starts at zero length and grows to full length over lineTween.duration.
		sprite.dimensions = sprite.dimensions.SetY(0);
		var finalDims = sprite.dimensions.SetY(finalHeight);
		Go.to(sprite, lineTween.duration, lineTween.Config.vector2Prop("dimensions", finalDims).onUpdate(SplitRefresh));

		// The fade starts after 4s and lasts 1s. The object is destroyed at 5.5s, once both tweens
		// have finished.
		Go.to(sprite, 1f, Go.GetConfig.floatProp("Alpha", 0f).setEaseType(GoEaseType.ExpoOut).setDelay(4f).onUpdate(SplitRefresh));

		Object.Destroy(lineObj, 5.5f);

		return lineObj;
	}
}
