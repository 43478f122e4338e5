using UnityEngine;

// A sound event asset: its clips (one is picked at random per play), loop flag, volume and pitch,
// the mixer group it belongs to, and how its 0..1 input parameter shapes volume and pitch.
public class TatSoundObject : ScriptableObject {
	public enum Group { World, UI, VO, Music }

	public AudioClip[] clips;
	public bool loop;
	public Group group;
	public float volume = 1f;
	public float pitch = 1f;
	[Tooltip("Factor at input 0 (x) and at input 1 (y).")]
	public Vector2 volumeAtInput = Vector2.one;
	public Vector2 pitchAtInput = Vector2.one;
	public float defaultInput = 1f;
	[Tooltip("When set, the input follows this global parameter of TatRtpcDict.")]
	public string rtpc;
	public float defaultFadeOut;

	public TatInstance Play (Vector3 position, float inputParameter = -1) {
		return TatPoolHostController.Take().Begin(this, null, position, inputParameter);
	}

	public TatInstance Play (Transform follow, float inputParameter = -1) {
		return TatPoolHostController.Take().Begin(this, follow, follow != null ? follow.position : Vector3.zero, inputParameter);
	}

	public AudioClip PickClip () {
		if (clips == null || clips.Length == 0) return null;
		return clips[Random.Range(0, clips.Length)];
	}
}
