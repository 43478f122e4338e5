/*
 * Shows and hides a tk2d refocus button with scale tweens and, when it is clicked in AR mode while
 * a target exists, asks the AR controller to reset that target.
 */
using UnityEngine;

public class ARRefocusButton : MonoBehaviour {

	public tk2dUIItem uiItem;

	/// <summary>
	/// Fetches the tk2dUIItem on first use when none was assigned, then caches it.
	/// </summary>
	public tk2dUIItem UIItem {
		get {
			if (uiItem == null) {
				uiItem = GetComponent<tk2dUIItem>();
			}
			return uiItem;
		}
	}

	void Awake () {
		gameObject.SetActive (false);
		// keep localscale at zero to prevent flickers
		transform.localScale = Vector3.zero;
		UIItem.enabled = false;
	}
	
	public void OnClickRefocus () {
		// Clicks do nothing outside AR mode or before a target has been found.
		if (!ARController.IsARMode) {
			return;
		}
		var ar = GameController.instance.arController;
		if (!ar.hasTarget) {
			return;
		}
		ar.ResetTarget();
	}

	public void OnPress() {
		// prevent screen taps on the gameboard
		GameController.instance.inputSystem.preventClick = true;
	}

	public void Show() {
		// An enabled item means the button is already shown, so repeated calls do not restart the
		// grow tween.
		if (UIItem.enabled) {
			return;
		}
		gameObject.SetActive(true);
		UIItem.enabled = true;
		Go.killAllTweensWithTarget(transform);
		transform.TweenLocalScale( 1, 0.5f, GoEaseType.BackOut, GoUpdateType.TimeScaleIndependentUpdate );

		foreach (var t in GetComponentsInChildren<Collider2D>()) {
			t.enabled = true;
		}
	}
	public void Hide () {
		// The item and colliders are disabled at once, so clicks stop even while the shrink tween
		// is still running.
		UIItem.enabled = false;
		Go.killAllTweensWithTarget(transform);
		// The object is deactivated only when the shrink finishes; killing tweens first stops a
		// pending grow from fighting this one.
		transform.TweenLocalScale( 0, 0.25f, GoEaseType.SineIn, GoUpdateType.TimeScaleIndependentUpdate ).setOnCompleteHandler( x => gameObject.SetActive( false ) );

		foreach (var t in GetComponentsInChildren<Collider2D>()) {
			t.enabled = false;
		}
	}

}
