using UnityEngine;

/// <summary>
/// Shows its indicator while the game runs faster than normal (hold-to-speed-up).
/// </summary>
public class TimeSpeedupVisuals : MonoBehaviour {
	public GameObject indicator;

	void Update () {
		indicator.SetActive(Time.timeScale > 1f);
	}
}
