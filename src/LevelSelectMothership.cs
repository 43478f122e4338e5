using UnityEngine;

// The mothership on the level map; a tap flies the camera to it and boards the ship's bridge.
public class LevelSelectMothership : MonoBehaviour {
	void OnClick () {
		if(!LevelSelectController.instance.inputSystem.preventClick)
			LevelSelectController.instance.ZoomToShip(transform);
	}
}
