/*
 * Central registry of inspector-assigned sound assets, plus static helpers that play them. Tat
 * sound objects go through sfx, sfxPoint, sfxTracked and sfxPointDelayed, each of which returns
 * null or does nothing for a null sound. The AudioClip overloads go through SoundKit instead and
 * position sounds against audioListenerTransform, which AudioListenerHelper sets when enabled. The
 * instance getter resolves the library from Globals and makes sure the Tat manager and pool host
 * exist before returning. The extension class at the end lets any MonoBehaviour or GameObject
 * trigger a sound at, or tracked to, its own transform.
 */
using UnityEngine;

public class AudioLibrary : MonoBehaviour
{
    /// <summary>
    /// Lazily takes the library from Globals on first access, but runs EnsureTatSetup on every
    /// access. Reading instance is therefore also what brings up the Tat audio system.
    /// </summary>
    public static AudioLibrary instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = Globals.audioLibrary;
            }

            EnsureTatSetup();

            return _instance;
        }
    }

    /// <summary>
    /// Creates the Tat manager from the prefab in Globals and sets up the pool host, but only while
    /// no Tat manager instance exists; once one exists this does nothing.
    /// </summary>
    public static void EnsureTatSetup()
    {
        if (TatManager.Instance == null)
        {
            TatManager.EnsureSetup(Globals.tatManagerPrefab);

            TatPoolHostController.EnsureSetup();
        }
    }
    
    /// <summary>
    /// Copies the game model's mute flags to the group fader as immediate volumes of 0 or 1, with
    /// no fade. SceneAudio.FadeIn and FadeOut leave muted groups out of their tweens.
    /// </summary>
    public static void UpdateMute()
    {
        if(GameModel.instance.MuteMusic)
        {
            TatGroupFader.Instance.MusicVolume = 0;
        }
        else
        {
            TatGroupFader.Instance.MusicVolume = 1;
        }

        if(GameModel.instance.MuteSFX)
        {
            TatGroupFader.Instance.AllSFXVolume = 0;
        }
        else
        {
            TatGroupFader.Instance.AllSFXVolume = 1;
        }
    }

    /// <summary>
    /// Plays the sound once at the transform's current position and does not follow it afterwards.
    /// A null transform falls back to ListenerTransform; if that is also null, the sound plays at
    /// the world origin. The default input parameter of -1 is passed straight to Play.
    /// </summary>
    public static TatInstance sfxPoint(TatSoundObject sound, Transform xform, float inputParameter = -1)
    {
        if (sound == null)
            return null;

        if (xform == null)
            xform = ListenerTransform;

        if (xform != null)
        {
            return sound.Play(xform.position, inputParameter);
        }
        else
            return sound.Play(Vector3.zero, inputParameter);
    }

    public static TatInstance sfxPoint(TatSoundObject sound, Vector3 position, float inputParameter = -1)
    {
        if (sound == null)
            return null;

        return sound.Play(position, inputParameter);
    }

    /// <summary>
    /// Unlike sfxPoint, passes the transform itself to Play so the sound follows it while playing;
    /// the transform is not checked for null here.
    /// </summary>
    public static TatInstance sfxTracked(TatSoundObject sound, Transform xform, float inputParameter = -1)
    {
        if (sound == null)
            return null;

        return sound.Play(xform, inputParameter);
    }

    /// <summary>
    /// Uses a Go tween on the sound object only as a timer: after delay seconds its onComplete
    /// plays the sound on the transform. Nothing is returned, so the caller gets no handle to the
    /// delayed instance.
    /// </summary>
    public static void sfxPointDelayed(TatSoundObject sound, Transform xform, float delay)
    {
        if (sound == null)
            return;

        Go.to(sound, delay, new GoTweenConfig().onComplete((x) =>
        {
            sound.Play(xform);
        }));

    }

    /// <summary>
    /// Prefers the transform registered by AudioListenerHelper, then the Tat listener's transform,
    /// else null; unlike sfx, it does not store the Tat fallback.
    /// </summary>
    public static Transform ListenerTransform
    {
        get
        {
            if (audioListenerTransform != null)
                return audioListenerTransform;

            if (TatListener.Instance != null && TatListener.Transform != null)
                return TatListener.Transform;

            return null;
        }
    }

    /// <summary>
    /// Plays the sound attached to the listener transform. If neither a registered nor a Tat
    /// listener exists, it logs a warning and still calls Play with a null transform.
    /// </summary>
    public static TatInstance sfx(TatSoundObject sound,float parameter = -1)
    {
        if (sound == null)
        {
            return null;
        }

        //set then check null again in case tatlistener wasnt there
        if (audioListenerTransform == null)
        {
            if (TatListener.Instance != null)
            {
                audioListenerTransform = TatListener.Transform;
            }
            else
                Debug.LogWarning("No audioListenerTransform assigned!");
        }

        return sound.Play(audioListenerTransform, parameter);
    }

    /// <summary>
    /// Needs a non-null transform; only its position at call time is used.
    /// </summary>
    public static SoundKit.SKSound sfxPoint(AudioClip clip, Transform xform, float vol = 1f)
    {
        return sfxPoint(clip, xform.position, vol);
    }

    /// <summary>
    /// AudioClip overload played through SoundKit. With no registered listener it logs an error and
    /// returns the instance unpositioned; otherwise it sets positional audio from the world
    /// position relative to the listener. A null from playSound is returned as is.
    /// </summary>
    public static SoundKit.SKSound sfxPoint(AudioClip clip, Vector3 worldPosition, float vol = 1f)
    {
        var instance = SoundKit.instance.playSound(clip, vol, 1f);

        if (instance != null)
        {
            if (audioListenerTransform == null)
            {
                Debug.LogError("No audio listener in the scene. Attach AudioListenerHelper to the camera.");
                return instance;
            }

            instance.UpdatePositionalAudio(worldPosition, audioListenerTransform.position);
        }

        return instance;
    }

    /// <summary>
    /// Same listener check as the positional overload, but attaches the instance to xform so it
    /// follows it. The loop flag is only applied when a listener is registered.
    /// </summary>
    public static SoundKit.SKSound sfxTracked(AudioClip clip, Transform xform, float vol = 1f, bool loop = false)
    {
        var instance = SoundKit.instance.playSound(clip, vol, 1f);

        if (instance != null)
        {
            if (audioListenerTransform == null)
            {
                Debug.LogError("No audio listener in the scene. Attach AudioListenerHelper to the camera.");
                return instance;
            }

            instance.setTracked(xform, audioListenerTransform);
            instance.setLoop(loop);
        }

        return instance;
    }

    /// <summary>
    /// Non-positional SoundKit playback at the given volume.
    /// </summary>
    public static SoundKit.SKSound sfx(AudioClip clip, float vol = 1f)
    {
        return SoundKit.instance.playSound(clip, vol);
    }

    public static SoundKit.SKSound sfxLoop(AudioClip clip)
    {
        return SoundKit.instance.playSoundLooped(clip);
    }

    public static void music(AudioClip clip)
    {
        SoundKit.instance.playBackgroundMusic(clip, true, true);
    }

    /// <summary>
    /// Set by AudioListenerHelper.OnEnable and, as a fallback, by sfx from the Tat listener; the
    /// SoundKit overloads need it to position their sounds.
    /// </summary>
    public static Transform audioListenerTransform;

    static AudioLibrary _instance;

    [Header("UI Stuff")]
    //shift
    public TatSoundObject shiftStart;
    public TatSoundObject shiftEnd;

    public TatSoundObject split;

    public TatSoundObject splitRumbleStart;
    public TatSoundObject splitRumbleEnd;
    public string shiftParam = "cut_speed";
    public string splitRumbleParam = "drag_rumble";
    public string splitRotateParam = "split_rotation";
    public TatSoundObject splitUndo;
    public TatSoundObject splitFail;

    public TatSoundObject splitPreviewStart;
    public TatSoundObject splitPreviewEnd;

    public TatSoundObject splitRotateStart;
    public TatSoundObject splitRotateEnd;

    //menu
    public AudioClip uiClick;

    public TatSoundObject menuOpen;
    public TatSoundObject menuClose;
    public TatSoundObject menuSelect;
    public TatSoundObject menuDeselect;

    public TatSoundObject genericButtonPress;
    public TatSoundObject genericButtonRelease;

    public TatSoundObject touchScreen;
    public TatSoundObject menuHoverOver;
    public TatSoundObject menuHoverOut;

    public TatSoundObject undoButtonPress;
    public TatSoundObject undoButtonRelease;

    public TatSoundObject levelSelectHoverOver;
    public TatSoundObject levelSelectHoverOut;

    //transition
    public TatSoundObject levelTransitionIn;
    public TatSoundObject levelTransitionTurn;
    public TatSoundObject levelTransitionOut;

    public TatSoundObject transitionDown;
    public TatSoundObject transitionUp;

    //Tutorial
    public TatSoundObject tutLine;
    public TatSoundObject tutPress;
    public TatSoundObject tutRelease;

    //finish
    public TatSoundObject levelWin;

    public TatSoundObject finaleFirst;
    public TatSoundObject finaleSecond;
    public TatSoundObject finaleThird;

    [Header("Transitions")]
    public TatSoundObject levelWinIn;
    public TatSoundObject levelWindWorld;
    public TatSoundObject bubbleIn;
    public TatSoundObject bubbleOut;
    public TatSoundObject worldFlyby;

    [Header("environment stuff")]
    public TatSoundObject mothershipScreenScanPlanets;
    public TatSoundObject mothershipScreenZoom;
    public TatSoundObject mothershipScreenScanBiome;
    public TatSoundObject mothershipScreenCounterAppear;
    public TatSoundObject mothershipScreenCounterLoop;
    public TatSoundObject mothershipScreenCounterFinish;
    public TatSoundObject mothershipScreenCounterFade;

    public TatSoundObject ambienceSpotWater;
    public TatSoundObject ambienceSpotLava;

    [Header("Moving Parts")]
    public TatSoundObject smallDoorOpen;
    public TatSoundObject smallDoorClose;

    public TatSoundObject powerDoorOpenStart;
    public TatSoundObject powerDoorOpenLoop;
    public TatSoundObject powerDoorOpenStop;

    public TatSoundObject powerDoorCloseStart;
    public TatSoundObject powerDoorCloseLoop;
    public TatSoundObject powerDoorCloseStop;

    public TatSoundObject waterRiseLoop;
    public TatSoundObject waterFallLoop;
    public TatSoundObject waterCurrentLoop;

    public TatSoundObject rockTeeter;

    [Header("Critter Stuff")]
    public TatSoundObject[] critterEnterSaucerList;
    public TatSoundObject critterEnterSaucer;
    public TatSoundObject critterEnterSaucerFinal;
    public TatSoundObject critterLasered;
    public TatSoundObject critterLavaburn;
    public TatSoundObject critterSquished;
    public TatSoundObject critterSpiked;
    public TatSoundObject critterSpikeballed;
    public TatSoundObject critterElectrified;
    public TatSoundObject critterElectrocutionLoop;

    public TatSoundObject critterPulledCurrent;
    public TatSoundObject critterLaunchUp;

    [Header("Prop Stuff")]

    public TatSoundObject tapSaucer;

    [Header("Laser and Satellite Stuff")]

    public TatSoundObject laserStart;
    public TatSoundObject laserLoop;
    public TatSoundObject laserStop;
    public TatSoundObject laserSurfaceLoop;
    public TatSoundObject laserSurfaceHit;
    public TatSoundObject laserPowerdishHit;
    public TatSoundObject laserDeflected;

    public TatSoundObject capacitorFillLoop;
    public TatSoundObject capacitorFilled;
    public TatSoundObject capacitorEmpty;

    public TatSoundObject satelliteUp;
    public TatSoundObject satelliteTopTurn;
    public TatSoundObject satelliteSignal;

    public TatSoundObject buttonEngage;
    public TatSoundObject buttonDisengage;
    public TatSoundObject buttonEngageLoop;

    [Header("Spaceship Stuff")]
    //spaceship
    public AudioClip takeoff;
    public AudioClip shipLanding;
    public AudioClip shipLegsRetract;
    public AudioClip shipLegsExtend;
    public AudioClip shipTouchGround;

    public TatSoundObject saucerLiftoff;
    public TatSoundObject saucerEngine;
    public TatSoundObject saucerEngineBypassFade;
    public TatSoundObject saucerEngineAR;
    public TatSoundObject saucerLand;
    public TatSoundObject saucerDisable;
    public TatSoundObject saucerDisableLoop;
    public TatSoundObject saucerEnable;
    public string saucerParam = "soucer_speed";

    [Header("Cablecar Stuff")]
    public TatSoundObject cablecarStart;
    public TatSoundObject cablecarLoop;
    public TatSoundObject cablecarStop;
    public TatSoundObject cablecarCritterEnter;
    public TatSoundObject cablecarCritterExit;

    [Header("AR Box")]
    public TatSoundObject[] ARboxHit;
    public TatSoundObject ARboxSettle;
    public TatSoundObject ARboxFlyIn;

    [Header("Unsorted")]
    public AudioClip landingBeaconActivate;

    public TatSoundObject escherDudeTransition;
}

/// <summary>
/// Shorthand extensions for playing library sounds at a component's own transform; all of them
/// route through AudioLibrary's static methods and keep its null-sound handling.
/// </summary>
public static class AudioLibraryExtensions
{
    /// <summary>
    /// A delay of zero or less plays immediately at the behaviour's position; a positive delay goes
    /// through the tween-based timer. No instance is returned either way.
    /// </summary>
    public static void SFXTriggerDelayed(this MonoBehaviour behaviour, TatSoundObject sound, float delay)
    {

        if(delay <= 0)
            AudioLibrary.sfxPoint(sound, behaviour.transform);

        else
        {
            AudioLibrary.sfxPointDelayed(sound, behaviour.transform, delay);
        }
        
    }
    /// <summary>
    /// Point triggers play at the transform's position at call time; the Tracked variants follow
    /// the transform while playing.
    /// </summary>
    public static TatInstance SFXTrigger(this MonoBehaviour behaviour, TatSoundObject sound)
    {
        return AudioLibrary.sfxPoint(sound, behaviour.transform);
    }
    public static TatInstance SFXTriggerTracked(this MonoBehaviour behaviour, TatSoundObject sound)
    {
        return AudioLibrary.sfxTracked(sound, behaviour.transform);
    }
    public static TatInstance SFXTriggerTracked(this MonoBehaviour behaviour, TatSoundObject sound, float inputParameter)
    {
        return AudioLibrary.sfxTracked(sound, behaviour.transform, inputParameter);
    }
    /// <summary>
    /// Plays at the given transform rather than the behaviour's own; a null xform falls back to the
    /// listener position.
    /// </summary>
    public static TatInstance SFXTrigger(this MonoBehaviour behaviour, TatSoundObject sound, Transform xform)
    {
        return AudioLibrary.sfxPoint(sound, xform);
    }

    /// <summary>
    /// Passes an input parameter along with a point sound at the behaviour's position.
    /// </summary>
    public static TatInstance SFXTrigger(this MonoBehaviour behaviour, TatSoundObject sound, float inputParameter)
    {
        return AudioLibrary.sfxPoint(sound, behaviour.transform, inputParameter);
    }

    /// <summary>
    /// GameObject versions of the same point and tracked triggers.
    /// </summary>
    public static TatInstance SFXTrigger(this GameObject obj, TatSoundObject sound)
    {
        return AudioLibrary.sfxPoint(sound, obj.transform);
    }

    public static TatInstance SFXTriggerTracked(this GameObject obj, TatSoundObject sound)
    {
        return AudioLibrary.sfxTracked(sound, obj.transform);
    }
}
