/*
 * Starts a scene's music and fades the Tat audio groups in, once per object, from Start unless the
 * game is in AR mode or startup is turned off. The track comes from the inspector when forceTrack
 * is set, otherwise from the scene's WorldBGM. No music starts when neither applies or when music
 * is muted in Globals. FadeIn and FadeOut tween the group fader's volumes using the asset's
 * settings, independent of time scale.
 */
using UnityEngine;

public class SceneAudio : MonoBehaviour
{
    public static SceneAudio instance;

    public AudioFaderSettings settings;

    public bool setStaticInstance = true;

    public bool activateOnStartup = true;

    [Tooltip("Selects the configured track if this variable is set to true. Otherwise will use WorldBGM logic")]
    public bool forceTrack;

    public MusicSoundBank.TrackList track;

    bool _started;

    void Awake()
    {
        if (setStaticInstance)
            instance = this;
    }

    void Start()
    {
        if (ARController.IsARMode)
            activateOnStartup = false;

        if (activateOnStartup)
            Startup();
    }

    private void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    public void Startup()
    {
        // Makes repeated Startup calls, from Start or elsewhere, do nothing after the first.
        if (_started == true)
            return;

        _started = true;

        PlayMusic();

        FadeIn();
    }

    public void PlayMusic()
    {
        if (Globals.instance.muteMusic) return;
        MusicSoundBank.TrackList trackList = MusicSoundBank.TrackList.World1;
        if (!SelectTrack(ref trackList))
            return;

        // A track that is already current is not restarted, so music carries on across scenes that
        // use the same track.
        if(TatMusic.Instance.currentLevel != trackList)
        {
            TatMusic.Instance.SetLevel(trackList);
            TatMusic.Instance.Play();
        }
    }

    bool SelectTrack(ref MusicSoundBank.TrackList track)
    {
        if(forceTrack == true)
        {
            track = this.track;
            return true;
        }

        if(WorldBGM.instance != null)
        {
            track = WorldBGM.instance.track;
            return true;
        }

        return false;
    }

    public void FadeIn()
    {
        // Fades each group to 1 except those muted in the game model, which UpdateMute keeps at 0.
        // Existing fader tweens are killed before the new one starts, so a running fade-out cannot
        // keep pulling volumes down.
        var tempConfig = Go.GetConfig.setDelay(settings.fadeInTween.delay).setUpdateType(GoUpdateType.TimeScaleIndependentUpdate).setEaseType(settings.fadeInTween.easeType);
        if (!GameModel.instance.MuteSFX)
        {
            tempConfig.floatProp("SFXVolume", 1f, false);
            tempConfig.floatProp("VOVolume", 1f,false);
        }
        if (!GameModel.instance.MuteMusic)
        {
            tempConfig.floatProp("MusicVolume", 1f, false);
        }

        Go.killAllTweensWithTarget(TatGroupFader.Instance);
        
        Go.to(TatGroupFader.Instance, settings.fadeInTween.duration, tempConfig);
    }

    public void FadeOut(bool includeMusic)
    {
        Go.killAllTweensWithTarget(TatGroupFader.Instance);

        var tempConfig = Go.GetConfig.setDelay(settings.fadeOutTween.delay).setUpdateType(GoUpdateType.TimeScaleIndependentUpdate).setEaseType(settings.fadeOutTween.easeType);
        if (!GameModel.instance.MuteSFX)
        {
            tempConfig.floatProp("SFXVolume", 0f, false);
            tempConfig.floatProp("VOVolume", 0f, false);
        }
        if (includeMusic && !GameModel.instance.MuteMusic)
        {
            tempConfig.floatProp("MusicVolume", 0f, false);
        }

        Go.to(TatGroupFader.Instance, settings.fadeOutTween.duration, tempConfig);
    }
}
