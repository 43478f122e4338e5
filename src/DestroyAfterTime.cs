using UnityEngine;

public class DestroyAfterTime : MonoBehaviour {
	public float time = 1f;

	float startTime;

	// Use this for initialization
	void Start () {
		startTime = Time.time;
	}
	
	// Update is called once per frame
	void Update () {
		// Uses scaled time, so a paused timescale also pauses the countdown.
		if (Time.time-startTime >= time) {
			Destroy(gameObject);
		}
	}
}
