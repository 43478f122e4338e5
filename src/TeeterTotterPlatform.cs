/*
 * Tilts a moving platform toward the side its critters stand on. Each physics step drops null or
 * dead critters. It maps each remaining position through the split manager into platform space and
 * scores it as x over halfWidth, clamped to ±1. The summed score picks a target angle between the
 * two constraints, and the angle is smoothed. The change in angle each step drives a creaking
 * sound.
 */
using UnityEngine;

public class TeeterTotterPlatform : MonoBehaviour {
	
	public MovingPlatform platform;
	
	public SmoothDampSettings rotationSmoothing = new SmoothDampSettings(.5f);
	public float rotation;
	
	public float leftConstraint = -10;
	public float rightConstraint = 10;
	
	[Tooltip("Platform will automatically calculate its width based on the bounding circle radius. might not always be accurate.")]
	public bool autoWidth = true;
	public float manualWidth;
	float halfWidth;

	public TeeterAudioSettings audioSettings;
	float audioVal;
	float audioVelo;
	TatInstance audioInstance;
	
	void Start() {
		if (autoWidth) {
			// halfWidth comes from the platform's bounding circle radius, or half of manualWidth.
			halfWidth = platform.target.boundingCircleRadius;
		}
		else {
			halfWidth = manualWidth*.5f;
		}
	}

	void FixedUpdate() {
		
		float totalWeight = 0;
		
		for (int i = 0; i < platform.dudes.length; i++) {
			WalkyDude dude = platform.dudes[i];
			if (dude == null || dude.isDead) {
				platform.dudes.RemoveAt(i);
				i--;
				continue;
			}
			Vector3 unsplitPos = GameController.instance.splitManager.GetUnsplitPosition(dude.xform.position);
			Vector2 localpos = platform.xform.InverseTransformPoint(unsplitPos);
			float weight = localpos.x / halfWidth;
			weight = Mathf.Clamp(weight, -1, 1);
			
			totalWeight += weight;
			
			
		}
		float combinedWeight = totalWeight;
		if (platform.dudes.length > 0) {
			totalWeight /= platform.dudes.length;
		}
		// The target uses the summed weights, and Lerp clamps its factor to 0..1: one critter at
		// the centre gives 0.5, midway between -10 and 10; one at the right edge gives 1, which is
		// leftConstraint; two at +1 also give leftConstraint.
		float targetRotation = Mathf.Lerp(rightConstraint, leftConstraint, (combinedWeight + 1)/2);
		float old = rotation;
		rotation = rotationSmoothing.GetValue(rotation, targetRotation);
		
		
		platform.xform.localRotation = Quaternion.AngleAxis(rotation, Vector3.forward);
		

		float deltaRot = rotation - old;
		if (audioSettings != null) UpdateAudio(deltaRot);
		
	}

	/// <summary>
	/// The rotation change is scaled (and scaled again when the platform is empty), clamped to 0..1
	/// as a magnitude, and smoothed; the tracked sound is created once and then only has its
	/// parameter updated.
	/// </summary>
	void UpdateAudio(float deltaRotation = 0) {
		deltaRotation *= audioSettings.scaler;
		if (platform.dudes.length == 0) {
			deltaRotation *= audioSettings.emptyScaler;
		}
		deltaRotation = Mathf.Clamp01(Mathf.Abs(deltaRotation));
		
		audioVelo = MathUtil.FixVelo(audioVelo);
		audioVal = Mathf.SmoothDamp(audioVal, deltaRotation, ref audioVelo, audioSettings.smoothTime, audioSettings.maxSpeed, Time.fixedDeltaTime);
		
		if (audioVal != 0) {
			if (audioInstance == null) audioInstance = AudioLibrary.sfxTracked(AudioLibrary.instance.rockTeeter, transform);
			else audioInstance.InputParameter01 = audioVal;
		}
	}

}
