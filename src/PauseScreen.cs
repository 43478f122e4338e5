/*
 * Runs the pause menu overlay. Awake hides the quit-to-desktop button, stacks resume, restart and
 * level-select centred on the button container, and sizes the backing sprite to match. OnEnable
 * disables the game's pause button collider, re-anchors the screen to the UI camera and plays the
 * open tweens. Close re-enables that collider, unpauses the game, plays the close tweens and
 * deactivates the object after the close tween's duration in real time. The closing flag blocks a
 * second close sequence until the screen is enabled again.
 */
using DarkTonic.MasterAudio;
using System.Collections;
using System.Collections.Generic;
using PX.Prefabs.Page.Fancy;
using UnityEngine;
using Chronos;

public class PauseScreen : MonoBehaviour
{
	public tk2dCameraAnchor[] cameraAnchors;
    public GameObject hiddenStuff;
    public GameObject tintObject;
    public GameObject resumeButton;
    public GameObject restartButton;
    public GameObject levelSelectButton;
    public GameObject quitToDesktopButton;
    public Transform unpauseButton;
    public GameObject buttonContainer;
    public Vector3 offsetPerOption = new Vector3(0, 1, 0);
    public tk2dSprite backgroundSprite;
    public tk2dSlicedSprite buttonBackgroundSprite;
    public float buttonBackgroundPaddingY = 1f;
    public SuperSimpleTweenSettings transitionInTween;
    public SuperSimpleTweenSettings transitionOutTween;

    bool closing;
    
    void Awake()
    {
        ActivateValidOptions();
    }

    void ActivateValidOptions()
    {
        List<GameObject> activeOptions = new List<GameObject>();

        //QUIT TO DESKTOP
        quitToDesktopButton.SetActive(false);

        //HANDLE POSITION

        activeOptions.Add(resumeButton);
        activeOptions.Add(restartButton);
        activeOptions.Add(levelSelectButton);

        PositionValidOptions(activeOptions);
    }

    void PositionValidOptions(List<GameObject> activeOptions)
    {
        Vector3 basePosition = buttonContainer.transform.position;
        // The first option starts half the stack's span before the container, which centres the
        // stack. With three options and offset (0, 1, 0), the buttons sit at y-1, y and y+1
        // relative to the container.
        Vector3 curPosition = basePosition - (activeOptions.Count-1) * offsetPerOption * 0.5f;

        for (int i = 0; i < activeOptions.Count; i++)
        {
            GameObject curSetting = activeOptions[i];
            curSetting.SetActive(true);
            curSetting.transform.position = curPosition;
            curPosition += offsetPerOption;
        }

        // Height is the option count times the absolute per-option y step times 100, plus padding
        // at both ends. Three options, a step of 1 and padding of 1 give 302.
        buttonBackgroundSprite.dimensions = buttonBackgroundSprite.dimensions.SetY( activeOptions.Count * Mathf.Abs(offsetPerOption.y) * 100 + buttonBackgroundPaddingY * 2 );
    }

    void Blur(float targetBlur, float duration, GoEaseType easeType)
    {

    }

    void OnEnable()
    {
        closing = false;
        if (GameController.instance != null)
        {
            // The pause button's collider stays off while the menu is open and is switched back on
            // in Close.
            var colider = GameController.instance.pauseButton.GetComponent<Collider2D>();
            if (colider != null)
            {
                colider.enabled = false;
            }
        }

        Blur(0f, 0f, GoEaseType.ExpoOut);
        Blur(5f, 2f, GoEaseType.ExpoOut);

        AudioLibrary.sfx(AudioLibrary.instance.menuOpen);

        if (hiddenStuff != null)
        {
            hiddenStuff.SetActive(false);
        }

        // Each anchor is pointed at the UI camera and its transform is updated immediately,
        // without waiting for its own update.
        foreach (var anchor in cameraAnchors)
        {
            anchor.AnchorCamera = GameController.instance.uiCamera;
            anchor.ForceUpdateTransform();
        }

        SettingsScreen.OpenScreenTweens(buttonContainer.transform, backgroundSprite, unpauseButton.gameObject, transitionInTween);
    }

    public void Close()
    {
        // Repeated Close calls are ignored until OnEnable clears the flag.
        if (closing)
        {
            return;
        }
        closing = true;

        if (GameController.instance != null)
        {
            var colider = GameController.instance.pauseButton.GetComponent<Collider2D>();
            if (colider != null)
            {
                colider.enabled = true;
            }
        }

        StartCoroutine(CloseSequence());
    }

    System.Collections.IEnumerator CloseSequence()
    {
        AudioLibrary.sfx(AudioLibrary.instance.menuClose);
        GameController.instance.SetPaused(false);

        float duration = transitionOutTween.duration;

        Blur(0, duration, GoEaseType.SineInOut);

        TransitionOut();
        // The wait uses real time, so it lasts the full tween duration whatever Time.timeScale is.
        yield return new WaitForSecondsRealtime(duration);

        gameObject.SetActive(false);
    }

    void TransitionOut()
    {
        SettingsScreen.CloseScreenTweens(buttonContainer.transform, backgroundSprite, unpauseButton.gameObject, transitionOutTween);
    }

    public void OnClickAnywhere()
    {
        Close();
        // Close runs first, and preventClick is set on the shared input system afterwards.
        GameController.instance.inputSystem.preventClick = true;
    }

    void OnClickControls()
    {
        GameController.instance.inputSystem.preventClick = true;
        Globals.instance.handleOnOtherSide = !Globals.instance.handleOnOtherSide;
    }

    void OnClickSingleHandle()
    {
        GameController.instance.inputSystem.preventClick = true;
        Globals.instance.slideOtherSide = !Globals.instance.slideOtherSide;
    }

    void OnClickExit()
    {
        TransitionOut();
        // The callback given to ExitLevel loads level select for the current level's ID.
        GameController.instance.ExitLevel(() => 
        {
            LevelSelectController.LoadForExitLevel(GameController.levelConfig.levelID, false);
        }, true, false);
    }

    void OnClickRestart()
    {
        TransitionOut();
        // manualRestart is set before RestartSequence is called, so the flag is already in place
        // when the sequence starts.
        GameController.instance.manualRestart = true;
        GameController.instance.RestartSequence();
    }

    void OnClickQuit()
    {
        QuitUtil.TryQuit();
    }

    public void ShowHiddenStuff()
    {
        if (hiddenStuff != null)
        {
            hiddenStuff.SetActive(true);
        }

        // Revealing the hidden items also switches off the tint object, and nothing in this class
        // switches it back on.
        tintObject.SetActive(false);
    }
}
