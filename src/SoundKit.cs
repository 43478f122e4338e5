/*
 * A lazily created singleton that survives scene loads and reuses AudioSources. playSound takes
 * the first free SKSound or adds a new source, resets it and sets an end time; a sound counts as
 * free once it is not looping and that time has passed. Music uses one separate source. Update
 * recomputes volume and pan for tracked sounds every frame.
 */
using UnityEngine;
using System.Collections.Generic;

// Plain AudioClip player on pooled AudioSources, with simple 2D distance volume and pan.
public class SoundKit : MonoBehaviour {
	public class SKSound {
		public static float LISTENER_INNER_RADIUS = 20f;
		public static float LISTENER_OUTER_RADIUS = 200f;
		public static float PAN_WIDTH = 200f;

		public AudioSource source;
		public float volume;
		public float endTime;
		Transform tracked, listener;

		public bool IsFree {
			// Uses unscaled time, so a pause or a time scale change does not hold a slot longer.
			get { return !source.loop && Time.unscaledTime >= endTime; }
		}

		public void UpdatePositionalAudio (Vector3 worldPos, Vector3 listenerPos) {
			Vector2 d = worldPos - listenerPos;
			// Full volume within 20 units, silent beyond 200, linear in between. For example, at a
			// distance of 110 the volume is half.
			source.volume = volume * (1f - Mathf.Clamp01((d.magnitude - LISTENER_INNER_RADIUS) / (LISTENER_OUTER_RADIUS - LISTENER_INNER_RADIUS)));
			// The pan reaches full left or right at a horizontal offset of 200 units.
			source.panStereo = Mathf.Clamp(d.x / PAN_WIDTH, -1f, 1f);
		}

		public void setTracked (Transform target, Transform listener) {
			tracked = target;
			this.listener = listener;
			Update();
		}

		public SKSound setLoop (bool loop) {
			source.loop = loop;
			return this;
		}

		public void Update () {
			if (tracked != null && listener != null) UpdatePositionalAudio(tracked.position, listener.position);
		}
	}

	static SoundKit _instance;

	public static SoundKit instance {
		get {
			if (_instance == null) {
				var go = new GameObject("SoundKit");
				DontDestroyOnLoad(go);
				_instance = go.AddComponent<SoundKit>();
			}
			return _instance;
		}
	}

	readonly List<SKSound> sounds = new List<SKSound>();
	SKSound music;

	public SKSound playSound (AudioClip clip, float volume, float pitch = 1f) {
		if (clip == null) return null;
		SKSound s = sounds.Find(x => x.IsFree);
		if (s == null) {
			s = new SKSound { source = gameObject.AddComponent<AudioSource>() };
			sounds.Add(s);
		}
		// Clears tracking left from an earlier use of a reused slot.
		s.setTracked(null, null);
		s.volume = volume;
		s.source.clip = clip;
		s.source.volume = volume;
		s.source.pitch = pitch;
		s.source.panStereo = 0f;
		s.source.loop = false;
		// Playing time is the clip length divided by pitch: a 2 s clip at pitch 2 frees its slot
		// after 1 s. Pitch is floored at 0.01 so the division never uses zero.
		s.endTime = Time.unscaledTime + clip.length / Mathf.Max(0.01f, Mathf.Abs(pitch));
		s.source.Play();
		return s;
	}

	public SKSound playSoundLooped (AudioClip clip) {
		var s = playSound(clip, 1f);
		// A looped sound never counts as free, so it keeps its source until looping is turned off.
		return s != null ? s.setLoop(true) : null;
	}

	// Keeps the current music when the same clip is already playing unless restart is set.
	public SKSound playBackgroundMusic (AudioClip clip, bool loop, bool restart) {
		if (music == null) music = new SKSound { source = gameObject.AddComponent<AudioSource>(), volume = 1f };
		// When the same clip is already playing and restart is false, it keeps playing from where
		// it is.
		if (!restart && music.source.clip == clip && music.source.isPlaying) return music;
		music.source.clip = clip;
		music.source.loop = loop;
		music.source.time = 0f;
		music.source.Play();
		return music;
	}

	void Update () {
		foreach (var s in sounds) s.Update();
	}
}
