/*
 * Keeps the last sampleCount vectors in a ring buffer and returns their mean; before the buffer
 * fills, only the values added so far are averaged, and an empty tracker returns zero.
 */
using UnityEngine;

/// <summary>
/// Rolling average of the last few per-frame deltas.
/// </summary>
public class VelocityTracker
{
	Vector3[] samples;
	int count;
	int next;

	public static VelocityTracker Create (int sampleCount) {
		VelocityTracker tracker = new VelocityTracker();
		tracker.samples = new Vector3[sampleCount];
		return tracker;
	}

	public void AddValue (Vector3 value) {
		samples[next] = value;
		next = (next + 1) % samples.Length;
		if (count < samples.Length) count++;
	}

	public Vector3 Get {
		get {
			Vector3 sum = Vector3.zero;
			for (int i = 0; i < count; i++) {
				sum += samples[i];
			}
			return count > 0 ? sum / count : sum;
		}
	}
}
