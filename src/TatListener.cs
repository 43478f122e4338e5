using UnityEngine;

// Marks the object that hears Tat sounds (usually the camera).
public class TatListener : MonoBehaviour {
	public static TatListener Instance { get; private set; }

	public static Transform Transform {
		get { return Instance != null ? Instance.transform : null; }
	}

	void Awake () {
		Instance = this;
	}

	void OnDestroy () {
		if (Instance == this) Instance = null;
	}
}
