using UnityEngine;

public class TitleController : MonoBehaviour
{
    public GameController gameController;

    public Texture2D googlePlaySaveTexture;
    // Use this for initialization
    void Awake()
    {
        Haptics.Init();
        AudioLibrary.EnsureTatSetup();
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        TransitionCard.Preload();

        //loading BuildData here primarily to load architectureName so the menu
        //can feign knowiing what the platform is before the GameCenterHook is initialized
        CloudBuildData.Init();
    }

    void Start()
    {
        if (!GameModel.startedFromTitle)
        {
            // The frame rate is set only on the first title load in a session; later returns leave
            // it as it is.
            Application.targetFrameRate = 60;
        }

        GameModel.startedFromTitle = true;

        if (Globals.instance.unlockAllLevels)
        {
            CheatPlanet._UnlockAllLevels(true);
        }

        GameModel.instance.OnTitleStart();

        AudioLibrary.UpdateMute();

        // The save texture must be set before CloudSaveUtil.Init.
        if (googlePlaySaveTexture != null)
        {
            GPSavedGameUtil.SetSaveTexture(googlePlaySaveTexture);
        }
        CloudSaveUtil.Init();

        // Gameplay input and the camera are turned off while the title screen is up.
        gameController.splitManager.input.enabled = false;
        gameController.inputSystem.InputEnabled = false;
        gameController.inputSystem.enabled = false;
        gameController.cameraController.enabled = false;
    }

    public void SocialLogin()
    {
        SocialUtil.TitleLogin();
    }

    // The title tap: a fresh profile opens the map on the game start, a returning one at its furthest level.
    public void OnClickStart()
    {
        if (TransitionCard.isRunning)
            return;

        TransitionCard.Basic(delegate {
            if (GameModel.instance.HasCompletedFirstLevel) {
                LevelSelectController.LoadToFurthestLevel();
            } else {
                LevelSelectController.ConfigureLoad(LevelSelectController.EntrySequenceType.GameStart, null);
                UnityEngine.SceneManagement.SceneManager.LoadScene(Scenes.LEVEL_SELECT);
            }
        });
    }

    void Update()
    {

    }
}
