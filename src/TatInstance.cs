using UnityEngine;
using System.Collections.Generic;

// One playing occurrence of a TatSoundObject on a pooled AudioSource. Follows a transform or stays
// at a point, mixes input, volume multiplier, fade and group volume every frame, and goes back to
// the pool when a one-shot ends or a stop fade finishes.
public class TatInstance : MonoBehaviour {
	public class Child {
		public AudioSource source;
	}

	public List<Child> instanceChildren = new List<Child>();

	TatSoundObject sound;
	Transform follow;
	float input;
	float played;
	float fade = 1f;
	float fadeTime;
	bool stopping;
	bool fadeInput;

	public float InputParameter01 {
		get { return input; }
		set { input = Mathf.Clamp01(value); }
	}

	public float VolumeMultiplier { get; set; }

	public TatInstance Begin (TatSoundObject s, Transform followTarget, Vector3 position, float inputParameter) {
		sound = s;
		follow = followTarget;
		transform.position = position;
		input = inputParameter < 0f ? s.defaultInput : Mathf.Clamp01(inputParameter);
		VolumeMultiplier = 1f;
		played = 0f;
		fade = 1f;
		stopping = false;
		var source = instanceChildren[0].source;
		source.clip = s.PickClip();
		source.loop = s.loop;
		source.time = 0f;
		Apply();
		source.Play();
		return this;
	}

	public void Stop (float fadeTime = -1f, bool fadeInput = true) {
		if (sound == null) return;
		if (fadeTime < 0f) fadeTime = sound.defaultFadeOut;
		if (fadeTime <= 0f) {
			Release();
			return;
		}
		if (stopping) return;
		stopping = true;
		this.fadeTime = fadeTime;
		this.fadeInput = fadeInput;
	}

	public void SetVolumeMultiplier (float m) {
		VolumeMultiplier = m;
		Apply();
	}

	public void TweenVolume (float target, float duration, GoEaseType easeType, bool playIfInactive, float delay) {
		var config = new GoTweenConfig().floatProp("VolumeMultiplier", target).setEaseType(easeType).setDelay(delay);
		// Runs on real time when asked to, so the fade also finishes while the game is paused.
		if (playIfInactive) config.setUpdateType(GoUpdateType.TimeScaleIndependentUpdate);
		// The instance lives on across scene loads, so its fade does too.
		Go.to(this, duration, config).killOnSceneLoad = false;
	}

	public void SetPosition (Vector3 worldPos) {
		follow = null;
		transform.position = worldPos;
	}

	void Update () {
		if (sound == null) return;
		float dt = Time.unscaledDeltaTime;
		var source = instanceChildren[0].source;
		if (stopping) {
			fade -= dt / fadeTime;
			if (fade <= 0f) {
				Release();
				return;
			}
		}
		played += dt * Mathf.Abs(source.pitch);
		if (!sound.loop && (source.clip == null || played >= source.clip.length)) {
			Release();
			return;
		}
		if (follow != null) transform.position = follow.position;
		Apply();
	}

	void Apply () {
		float x = string.IsNullOrEmpty(sound.rtpc) ? input : TatRtpcDict.GetValue(sound.rtpc, input);
		if (stopping && fadeInput) x *= fade;
		var source = instanceChildren[0].source;
		source.volume = sound.volume * Mathf.Lerp(sound.volumeAtInput.x, sound.volumeAtInput.y, x) * VolumeMultiplier * fade * TatGroupFader.Instance.GetVolume(sound.group);
		source.pitch = sound.pitch * Mathf.Lerp(sound.pitchAtInput.x, sound.pitchAtInput.y, x);
	}

	void Release () {
		Go.killAllTweensWithTarget(this);
		instanceChildren[0].source.Stop();
		sound = null;
		follow = null;
		TatPoolHostController.Return(this);
	}
}
