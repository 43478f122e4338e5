/*
 * Scene-held set of intro-sequence sounds, exposed through a static instance that Awake sets and
 * OnDestroy clears. When several exist, the last to wake wins, and destroying any of them clears
 * the field.
 */
using UnityEngine;

public class AudioLibraryIntroSequence : MonoBehaviour
{
    public static AudioLibraryIntroSequence instance;

    public TatSoundObject intro04ShipInt;
    public TatSoundObject intro09Move;

    public TatSoundObject mothershipAmbience;

    public TatSoundObject counterAppear;
    public TatSoundObject counterDisappear;
    public TatSoundObject counterLoop;
    public TatSoundObject counterFinish;

    public TatSoundObject screenScanBiome;

    public TatSoundObject screenScanPlanets;

    public TatSoundObject screenZoom;

    public TatSoundObject mothershipEngines;

    public TatSoundObject mothershipDepartLoop;

    public TatSoundObject mothershipFinalLaunch;

    void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        instance = null;
    }
}
