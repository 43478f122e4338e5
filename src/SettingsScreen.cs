/*
 * Open sets isOpen and loads the Settings scene additively; the scene's instance registers itself
 * in Awake and plays the open tweens in Start. TryClose runs the close once per opening: it tells
 * level select, tweens out on real time, waits the same time, tells level select again and
 * destroys itself, and OnDestroy clears isOpen and instance. The click handlers flip GameModel
 * settings and save after each change.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The settings panel, the additive "Settings" scene opened over level select. Its buttons switch
/// the profile settings; closing hands input back to level select.
/// </summary>
public class SettingsScreen : MonoBehaviour {
	public static bool isOpen;

	static SettingsScreen instance;
	static bool closing;

	public Transform content;
	public tk2dSprite background;
	public GameObject closeButton;
	public SuperSimpleTweenSettings openTween = new SuperSimpleTweenSettings(0.4f, GoEaseType.BackOut);
	public SuperSimpleTweenSettings closeTween = new SuperSimpleTweenSettings(0.25f, GoEaseType.ExpoIn);

	public static void Open () {
		// Keeps a second click from loading the scene again while it is already open.
		if (isOpen) {
			return;
		}
		isOpen = true;
		// Cleared so that the newly loaded instance can be closed.
		closing = false;
		SceneManager.LoadScene(Scenes.SETTINGS, LoadSceneMode.Additive);
	}

	public static void TryClose () {
		// Until the new scene's Awake has run, instance is null and the call does nothing.
		if (instance == null || closing) {
			return;
		}
		closing = true;
		instance.StartCoroutine(instance.CloseSequence());
	}

	void Awake () {
		instance = this;
	}

	void Start () {
		OpenScreenTweens(content, background, closeButton, openTween);
	}

	IEnumerator CloseSequence () {
		if (LevelSelectController.instance != null) {
			LevelSelectController.instance.OnSettingsStartClosing(closeTween.duration);
		}
		CloseScreenTweens(content, background, closeButton, closeTween);
		// The real-time wait stays in step with the tweens, which ignore the time scale.
		yield return new WaitForSecondsRealtime(closeTween.duration);

		if (LevelSelectController.instance != null) {
			LevelSelectController.instance.OnSettingsClosed();
		}
		// Destroying the object runs OnDestroy, which marks the screen closed.
		Destroy(gameObject);
	}

	// A scene load can end the close sequence early; the screen must still count as closed.
	void OnDestroy () {
		isOpen = false;
		instance = null;
	}

	void OnClickClose () {
		TryClose();
	}

	void OnClickMusic () {
		GameModel.instance.MuteMusic = !GameModel.instance.MuteMusic;
		// UpdateMute runs after the flag changes so audio uses the new value.
		AudioLibrary.UpdateMute();
		GameModel.instance.ForceSave();
	}

	void OnClickSFX () {
		GameModel.instance.MuteSFX = !GameModel.instance.MuteSFX;
		AudioLibrary.UpdateMute();
		GameModel.instance.ForceSave();
	}

	void OnClickHaptics () {
		GameModel.instance.EnableHaptics = !GameModel.instance.EnableHaptics;
		GameModel.instance.ForceSave();
	}

	void OnClickBatterySaver () {
		GameModel.instance.BatterySaver = !GameModel.instance.BatterySaver;
		// Battery saver caps the frame rate at 30 instead of 60.
		Application.targetFrameRate = GameModel.instance.BatterySaver ? 30 : 60;
		GameModel.instance.ForceSave();
	}

	void OnClickSignIn () {
		// When signed out, this starts a login; otherwise it only marks the profile signed out.
		// Both paths save.
		if (GameModel.instance.SignedOut) {
			SocialUtil.TitleLogin();
		} else {
			GameModel.instance.SignedOut = true;
		}
		GameModel.instance.ForceSave();
	}

	void OnClickCredits () {
		// Credits load right after the close starts, while the close sequence is still running.
		TryClose();
		LevelSelectController.instance.LoadCredits();
	}

	/// <summary>
	/// Panel in: content and close button grow from nothing while the background fades in, on real
	/// time so it also runs while the game is paused.
	/// </summary>
	public static void OpenScreenTweens (Transform content, tk2dSprite background, GameObject closeButton, SuperSimpleTweenSettings tween) {
		content.localScale = Vector3.zero;
		closeButton.transform.localScale = Vector3.zero;
		background.Alpha = 0f;
		ScreenTweens(content, background, closeButton, tween, 1f);
	}

	public static void CloseScreenTweens (Transform content, tk2dSprite background, GameObject closeButton, SuperSimpleTweenSettings tween) {
		ScreenTweens(content, background, closeButton, tween, 0f);
	}

	/// <summary>
	/// Earlier tweens on the same targets are killed first, so closing during the open starts from
	/// the current scale and alpha.
	/// </summary>
	static void ScreenTweens (Transform content, tk2dSprite background, GameObject closeButton, SuperSimpleTweenSettings tween, float to) {
		Go.killAllTweensWithTarget(content);
		Go.killAllTweensWithTarget(background);
		Go.killAllTweensWithTarget(closeButton.transform);
		Go.to(content, tween.duration, new GoTweenConfig().scale(Vector3.one * to).setEaseType(tween.easeType).setUpdateType(GoUpdateType.TimeScaleIndependentUpdate));
		Go.to(closeButton.transform, tween.duration, new GoTweenConfig().scale(Vector3.one * to).setEaseType(tween.easeType).setUpdateType(GoUpdateType.TimeScaleIndependentUpdate));
		// The background's Alpha property is tweened by its name.
		Go.to(background, tween.duration, new GoTweenConfig().floatProp("Alpha", to).setEaseType(tween.easeType).setUpdateType(GoUpdateType.TimeScaleIndependentUpdate));
	}
}
