/*
 * Drives a level marker's visuals from its status. SetStatus shows the completed object, shrinks
 * the node to nothing when Hidden, and moves the open fill toward 1 for statuses from Unlocked up.
 * PlanetHide and PlanetReveal hold the node at zero scale apart from the status, and reveal grows
 * it back unless the marker is Hidden. OnDoneProgressionTween snaps the fill to whatever SetStatus
 * last aimed for.
 */
using UnityEngine;

// The look of a LevelMarker: node shown or hidden, open fill, completed mark and label.
public class LevelMarkerVisuals : MonoBehaviour {
	[System.Serializable]
	public class Settings {
		public float planetRevealDelay = 0.15f;
		public SuperSimpleTweenSettings revealTween = new SuperSimpleTweenSettings(0.4f, GoEaseType.BackOut);
	}

	public Settings settings = new Settings();
	public Transform node;
	public Transform openObject;
	public GameObject completedObject;
	public tk2dTextMesh label;

	LevelMarker.Status status;
	float openValue;
	float targetOpen;
	bool planetHidden;
	GoTween openTween;

	public float LabelAlpha {
		get { return label.Alpha; }
		set { label.Alpha = value; }
	}

	public float OpenValue {
		get { return openValue; }
		set {
			openValue = value;
			openObject.localScale = Vector3.one * value;
		}
	}

	public void SetStatus (LevelMarker.Status status, float duration, GoEaseType ease) {
		this.status = status;
		completedObject.SetActive(status == LevelMarker.Status.Completed);
		// While the planet is hidden the node stays at zero; PlanetReveal restores its scale
		// later.
		if(!planetHidden)
			node.localScale = status == LevelMarker.Status.Hidden ? Vector3.zero : Vector3.one;

		// Stops a running fill tween first so two tweens never drive OpenValue at once.
		KillOpenTween();
		// Relies on the enum order: every status declared from Unlocked onward counts as open.
		targetOpen = status >= LevelMarker.Status.Unlocked ? 1f : 0f;
		if(duration <= 0f)
			OpenValue = targetOpen;
		else
			openTween = Go.to(this, duration, new GoTweenConfig().floatProp("OpenValue", targetOpen).setEaseType(ease));
	}

	public void PlanetHide () {
		planetHidden = true;
		node.localScale = Vector3.zero;
	}

	public void PlanetReveal () {
		planetHidden = false;
		// A Hidden marker stays at zero scale even after the reveal.
		if(status == LevelMarker.Status.Hidden)
			return;
		this.SFXTrigger(LevelSelectAudioLibrary.instance.newPlanetNodeReveal);
		node.TweenLocalScale(1f, settings.revealTween.duration, settings.revealTween.easeType);
	}

	public void OnDoneProgressionTween () {
		KillOpenTween();
		OpenValue = targetOpen;
	}

	void KillOpenTween () {
		if(openTween != null) {
			openTween.destroy();
			openTween = null;
		}
	}
}
