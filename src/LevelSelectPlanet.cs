using System.Collections.Generic;
using UnityEngine;

// A planet on the level map: holds its markers and fades its close-up art in while it is the current planet.
public class LevelSelectPlanet : MonoBehaviour {
	public int id;
	public List<LevelMarker> levelMarkers = new List<LevelMarker>();
	public float radius = 5f;
	public OrbitPlanet orbit;
	public LevelSelectPlanetConfig config = new LevelSelectPlanetConfig();
	public float pullCameraZScaler = 1f;
	public Transform linksContainer;
	public GameObject planetObject;
	public bool askForReview;
	[System.NonSerialized] public bool isBeingRevealed;

	GoTween visibilityTween;

	public Transform xform {
		get { return transform; }
	}

	public float PlanetObjectVisibility { get; set; }

	// A bonus planet stays away until the bonus unlock has revealed it; the others start with their art hidden until the camera is on them.
	public void UpdateVisibility () {
		PlanetData data = Globals.instance.GetPlanetByID(id);
		if(data != null && data.type == PlanetData.PlanetType.Bonus && !GameModel.instance.IsBonusPlanetRevealed(id))
			gameObject.SetActive(false);
		ShowPlanet(false, 0f);
	}

	public void ShowPlanet (bool show, float duration) {
		if(visibilityTween != null)
			visibilityTween.destroy();
		float target = show ? 1f : 0f;
		planetObject.FadeSprites(target, duration, GoEaseType.SineInOut);
		if(duration <= 0f)
			PlanetObjectVisibility = target;
		else
			visibilityTween = Go.to(this, duration, new GoTweenConfig().floatProp("PlanetObjectVisibility", target).setEaseType(GoEaseType.SineInOut));
	}

	// Tap message from the planet's UI item.
	void OnClick () {
		if(!LevelSelectController.instance.inputSystem.preventClick)
			LevelSelectController.instance.ZoomToPlanet(this);
	}
}
