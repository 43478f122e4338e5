/*
 * Level-select music and sounds for unlock progression and level buttons, reachable through a
 * static instance that Awake sets and OnDestroy clears. Destroying any instance clears the field,
 * even if it is not the current one.
 */
using UnityEngine;

public class LevelSelectAudioLibrary : MonoBehaviour
{
    public static LevelSelectAudioLibrary instance;

    public AudioClip music;

    [Header("Progression Sequence")]
    public TatSoundObject newLevelDraw;
    public TatSoundObject newLevelDrawStop;
    public TatSoundObject levelUnlock;

    public TatSoundObject newPlanetDraw;
    public TatSoundObject newPlanetDrawStop;
    public TatSoundObject newPlanetUnlock;
    public TatSoundObject newPlanetNodeReveal;

    [Header("Level Buttons")]

    public TatSoundObject levelButtonPress;

    public TatSoundObject levelButtonRelease;

    public TatSoundObject levelButtonHoverOver;

    public TatSoundObject levelButtonHoverOut;

    void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        instance = null;
    }
}
