using UnityEngine;

// The line between two level markers, drawn from the first toward the second as Progress goes 0 to 1.
public class LevelMarkerConnector : MonoBehaviour {
	public LineRenderer line;
	public LevelMarker from;
	public LevelMarker to;

	float progress;
	GoTween progressTween;

	public float Progress {
		get { return progress; }
		set {
			progress = value;
			UpdateLine();
		}
	}

	public void BuildConnection (LevelMarker from, LevelMarker to) {
		this.from = from;
		this.to = to;
		line.useWorldSpace = true;
		line.positionCount = 2;
		var planetData = Globals.instance.GetPlanetByID(from.planet.id);
		if(planetData != null)
			line.startColor = line.endColor = planetData.lineColor;
		UpdateLine();
	}

	public void TweenProgress (float target, float duration, GoEaseType ease) {
		if(progressTween != null)
			progressTween.destroy();
		progressTween = Go.to(this, duration, new GoTweenConfig().floatProp("Progress", target).setEaseType(ease));
	}

	public void UpdateLine () {
		Vector3 start = from.transform.position;
		line.SetPosition(0, start);
		line.SetPosition(1, Vector3.Lerp(start, to.transform.position, progress));
		line.enabled = progress > 0f;
	}

	// Markers on orbiting planets move, so the ends follow them.
	void LateUpdate () {
		UpdateLine();
	}
}
