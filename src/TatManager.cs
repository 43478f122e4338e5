using UnityEngine;

// Root of the Tat audio system: one object kept across scenes that carries the group fader and
// the music player.
public class TatManager : MonoBehaviour {
	public static TatManager Instance { get; private set; }

	public static void EnsureSetup (GameObject prefab) {
		if (Instance != null) return;
		var go = prefab != null ? Instantiate(prefab) : new GameObject("TatManager");
		DontDestroyOnLoad(go);
		if (go.GetComponent<TatManager>() == null) go.AddComponent<TatManager>();
	}

	void Awake () {
		Instance = this;
		if (GetComponent<TatGroupFader>() == null) gameObject.AddComponent<TatGroupFader>();
		if (GetComponent<TatMusic>() == null) gameObject.AddComponent<TatMusic>();
	}
}
