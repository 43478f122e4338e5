/*
 * Declares the track a scene's music should use; SceneAudio reads it through the static instance
 * when no track is forced.
 */
using UnityEngine;

public class WorldBGM : MonoBehaviour {
    public static WorldBGM instance;
    public MusicSoundBank.TrackList track;
	
	void Awake () {

        if (instance != null)
            Destroy(instance);
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }
	
}
