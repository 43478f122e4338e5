using UnityEngine;

/// <summary>
/// The marker shown under a finger (or at a split's anchor); it tints to invalidColor when the
/// gesture it marks cannot go ahead.
/// </summary>
public class TouchVisuals : MonoBehaviour {
	public Renderer marker;
	public Color validColor = Color.white;
	public Color invalidColor = Color.red;

	[System.NonSerialized] public Vector3 originalScale;
	private bool isValid = true;

	void Awake () {
		originalScale = transform.localScale;
	}

	public bool IsValid {
		get { return isValid; }
	}

	public float Scale {
		set { transform.localScale = new Vector3(value, value, value); }
	}

	public void UpdatePosition (Vector3 worldPos) {
		transform.position = worldPos;
	}

	public void SetIsValid (bool valid, float duration) {
		isValid = valid;
		if(marker == null) return;
		Go.killAllTweensWithTarget(marker.material);
		Go.to(marker.material, duration, new GoTweenConfig().colorProp("color", valid ? validColor : invalidColor));
	}

	public void Deactivate () {
		gameObject.SetActive(false);
	}
}
