/*
 * Wobbles a transform by a per-axis sine offset multiplied by scaler, in Update or LateUpdate.
 * begin fades the wobble in by tweening Scaler up from zero. levelIntro fades it from half
 * strength to zero, then disables the component. In absolute mode the offset is added to the
 * position captured in OnEnable; in relative mode only its change since the last frame is applied,
 * keeping other motion.
 */
using UnityEngine;

// Optionally use this to wobble menu stuff
public class DrunkMovement : MonoBehaviour {
	public Transform xform;
	public SineWaveSettings xWave;
	public SineWaveSettings yWave;
	public SineWaveSettings zWave;
	Vector3 basePos;

	public SimpleTweenSettings beginTween;
	public SimpleTweenSettings levelIntroTween;
	public bool relative;
	Vector3 lastOffset;

	public bool updateInLateUpdate;
	public bool useLocalPos;

	public float scaler = 1f;

	/// <summary>
	/// The Go tweens in begin and levelIntro drive scaler through this property by the name
	/// "Scaler".
	/// </summary>
	public float Scaler {
		get {
			return scaler;
		}

		set {
			scaler = value;
		}
	}

	void Awake () {
		if (xform == null) {
			xform = transform;
		}
	}

	public void begin(float durationScaler=1f, float target=1f) {
		scaler = 0f;
		enabled = true;
		Go.to(this, beginTween.duration * durationScaler, beginTween.Config.floatProp("Scaler", target));
	}

	public void levelIntro() {
		scaler = 0.5f;
		enabled = true;
		Go.to(this, levelIntroTween.duration, levelIntroTween.Config.floatProp("Scaler", 0f).onComplete(OnComplete));
	}

	void OnComplete(AbstractGoTween tween) {
		scaler = 0f;
		
		enabled = false;
	}

	void OnEnable() {
		if (useLocalPos) {
			basePos = xform.localPosition;
		} else {
			basePos = xform.position;
		}
		// Seeding lastOffset here stops the first relative update after enabling from jumping by
		// the whole offset.
		lastOffset = Offset;
	}

	public Vector3 Offset {
		get { return new Vector3(xWave.GetValue(), yWave.GetValue(), zWave.GetValue()) * scaler; }
	}

	void Update () {
		if (!updateInLateUpdate) {
			UpdateDrunk();
		}
	}

	void LateUpdate() {
		if (updateInLateUpdate) {
			UpdateDrunk();
		}
	}

	void UpdateDrunk() {
		Vector3 offset = Offset;
		if (useLocalPos) {
			if (relative) {
				// Example: offset going from (0,1,0) to (0,1.5,0) moves the object up 0.5 wherever
				// other code has placed it.
				xform.localPosition = xform.localPosition + offset - lastOffset;
			} else {
				xform.localPosition = basePos + offset;
			}
		} else {
			if (relative) {
				xform.position = xform.position + offset - lastOffset;
			} else {
				xform.position = basePos + offset;
			}
		}
		lastOffset = offset;
	}
}
