using UnityEngine;

/// <summary>
/// Jitters its own transform's local position with a random offset that fades out over the shake,
/// then puts it back. A new shake replaces the current one only if it is stronger than what is left.
/// </summary>
public class Shaker : MonoBehaviour {
	private Vector3 restPosition;
	private float magnitude;
	private float duration;
	private float timeLeft;

	public void Shake (float magnitude, float duration) {
		if(timeLeft <= 0f) {
			restPosition = transform.localPosition;
		}
		else if(magnitude < CurrentMagnitude) {
			return;
		}
		this.magnitude = magnitude;
		this.duration = Mathf.Max(duration, 0.0001f);
		timeLeft = this.duration;
	}

	float CurrentMagnitude {
		get { return magnitude * timeLeft / duration; }
	}

	void LateUpdate () {
		if(timeLeft <= 0f) return;
		timeLeft -= Time.unscaledDeltaTime;
		if(timeLeft <= 0f) {
			transform.localPosition = restPosition;
			return;
		}
		transform.localPosition = restPosition + new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0f) * CurrentMagnitude;
	}
}
