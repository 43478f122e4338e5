using UnityEngine;

// Disables the specified gameobject or component when
// battery saver is turned on.
public class BatterySaverDisabler : MonoBehaviour {
	public GameObject gameObjectToDisable;
	public MonoBehaviour componentToDisable;

	void Awake () {
		// Runs only in Awake, so turning battery saver on later has no effect on objects that
		// already exist.
		if (GameModel.instance.BatterySaver) {
			if (gameObjectToDisable != null) {
				gameObjectToDisable.SetActive(false);
			}

			if (componentToDisable != null) {
				componentToDisable.enabled = false;
			}
		}
	}
}
