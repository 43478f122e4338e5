/*
 * Places and rotates a split line's visuals and drives their colour through fades. Every colour
 * change goes through LineColor, which mixes the base colour with overslideColor by the current
 * overslide amount, so fades and overslide combine.
 */
using UnityEngine;

/// <summary>
/// The on-screen line of one split, with the drag handle that rides on its right side. Its colour
/// shows whether the split can still be shifted, and strains toward overslideColor when shifted
/// past the limit.
/// </summary>
public class SplitLineVisuals : MonoBehaviour {
	public Renderer line;
	public SplitLineHandle rightHandle;
	public Color enabledColor = Color.white;
	public Color disabledColor = new Color(1f, 1f, 1f, 0.35f);
	public Color neutralColor = new Color(1f, 1f, 1f, 0.6f);
	public Color overslideColor = Color.red;
	public float fadeDuration = 0.3f;

	[System.NonSerialized] public SplitData data;
	private Color lineColor;
	private float overslide;

	public void Place (SplitData data) {
		this.data = data;
		transform.position = data.lineVisualsCenter;
		transform.rotation = Quaternion.AngleAxis(data.splitLine.AngleDegrees, Vector3.forward);
		rightHandle.data = data;
		rightHandle.UpdateHandlePosition();
		ShowEnabled(true, 0f);
	}

	public void ShowEnabled (bool enabled, float duration = 0.3f) {
		rightHandle.gameObject.SetActive(enabled);
		FadeTo(enabled ? enabledColor : disabledColor, duration);
	}

	public void OnNewSplitStarted () {
		FadeTo(neutralColor, fadeDuration);
	}

	public void OnNewSplitCancelled () {
		ShowEnabled(true, fadeDuration);
	}

	public void OnNewSplitCreated () {
		ShowEnabled(false, fadeDuration);
	}

	public void Activate () {
		// A locked split shows as disabled, with its handle hidden.
		ShowEnabled(!data.locked, fadeDuration);
	}

	public void AnimateDestroy (float duration) {
		rightHandle.gameObject.SetActive(false);
		// Keeps the current hue and fades only the alpha.
		FadeTo(new Color(lineColor.r, lineColor.g, lineColor.b, 0f), duration);
	}

	public void PoolReset () {
		// Stops running fades so they do not recolour the object once it is reused.
		Go.killAllTweensWithTarget(this);
		data = null;
		overslide = 0f;
	}

	public float OverslideEffect {
		set {
			overslide = value;
			// Reapplies the stored base colour so the new blend shows at once.
			LineColor = lineColor;
		}
	}

	// Tweened by name.
	public Color LineColor {
		get { return lineColor; }
		set {
			lineColor = value;
			// At overslide 0.5, white blended toward red gives (1, 0.5, 0.5, 1).
			if(line != null) line.material.color = Color.Lerp(value, overslideColor, overslide);
		}
	}

	void FadeTo (Color color, float duration) {
		// Killing first stops an earlier fade from overwriting this one.
		Go.killAllTweensWithTarget(this);
		if(duration <= 0f) LineColor = color;
		else Go.to(this, duration, new GoTweenConfig().colorProp("LineColor", color));
	}
}
