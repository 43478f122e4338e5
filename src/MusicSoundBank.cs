/*
 * Maps each TrackList value to the clip at the same index in tracks. None, an index past the
 * array, or a missing array gives null.
 */
using UnityEngine;

// The music tracks, one clip per TrackList entry.
[CreateAssetMenu(fileName = "MusicSoundBank", menuName = "Tat/Music Sound Bank", order = 2)]
public class MusicSoundBank : ScriptableObject {
	public enum TrackList {
		None = -1,
		World1,
		World2,
		World3,
		World4,
		World5,
		World6,
		World7,
		World8,
		Title,
		LevelSelect,
		Credits,
	}

	public AudioClip[] tracks;
	public float volume = 1f;

	public AudioClip GetClip (TrackList track) {
		int i = (int)track;
		return tracks != null && i >= 0 && i < tracks.Length ? tracks[i] : null;
	}
}
