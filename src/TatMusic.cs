/*
 * Awake adds a looping AudioSource. SetLevel only records the track, and Play loads that track's
 * clip from the bank and restarts it from zero. Update reapplies the volume every frame, so
 * changes to the music group volume take effect during playback.
 */
using UnityEngine;

// Plays the selected music track in a loop on its own AudioSource, at the music group volume.
public class TatMusic : MonoBehaviour {
	static TatMusic instance;

	public static TatMusic Instance {
		get {
			// Setting up the manager adds this component if it is missing, and its Awake fills
			// instance.
			if (instance == null) TatManager.EnsureSetup(null);
			return instance;
		}
	}

	public MusicSoundBank bank;
	public MusicSoundBank.TrackList currentLevel = MusicSoundBank.TrackList.None;

	AudioSource source;

	void Awake () {
		instance = this;
		source = gameObject.AddComponent<AudioSource>();
		source.loop = true;
	}

	public void SetLevel (MusicSoundBank.TrackList track) {
		currentLevel = track;
	}

	public void Play () {
		source.clip = bank != null ? bank.GetClip(currentLevel) : null;
		source.time = 0f;
		UpdateVolume();
		source.Play();
	}

	public void StopAllImmediately () {
		source.Stop();
		currentLevel = MusicSoundBank.TrackList.None;
	}

	void Update () {
		UpdateVolume();
	}

	void UpdateVolume () {
		source.volume = (bank != null ? bank.volume : 1f) * TatGroupFader.Instance.MusicVolume;
	}
}
