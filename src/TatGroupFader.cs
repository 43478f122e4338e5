using UnityEngine;

// Group volumes of the Tat mixer. MusicVolume and AllSFXVolume are the mute switches, SFXVolume and
// VOVolume the scene fades, ARWorldVolume dims world sounds in AR; all multiply together.
public class TatGroupFader : MonoBehaviour {
	static TatGroupFader instance;

	public static TatGroupFader Instance {
		get {
			if (instance == null) TatManager.EnsureSetup(null);
			return instance;
		}
	}

	public float MusicVolume { get; set; }
	public float AllSFXVolume { get; set; }
	public float SFXVolume { get; set; }
	public float VOVolume { get; set; }
	public float ARWorldVolume { get; set; }

	void Awake () {
		instance = this;
		MusicVolume = AllSFXVolume = SFXVolume = VOVolume = ARWorldVolume = 1f;
	}

	public float GetVolume (TatSoundObject.Group group) {
		switch (group) {
		case TatSoundObject.Group.Music: return MusicVolume;
		case TatSoundObject.Group.VO: return AllSFXVolume * VOVolume;
		case TatSoundObject.Group.UI: return AllSFXVolume * SFXVolume;
		default: return AllSFXVolume * SFXVolume * ARWorldVolume;
		}
	}
}
