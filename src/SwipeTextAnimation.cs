/*
 * Bobs each character of a text mesh vertically on a repeating cycle; each character's phase is
 * shifted by offetPerChar, so the motion ripples across the text. GetValue shapes one cycle into
 * rest (0 to .25), an outCurve rise (.25 to .5), an inCurve return from -1 (.5 to .75) and rest
 * again. Time is measured from OnEnable or ForceUpdate.
 */
using UnityEngine;

public class SwipeTextAnimation : MonoBehaviour {
	public SineWaveSettings sinewave;

	public tk2dTextMesh text;
	public SplittableMesh splittableMesh;
	
	public float offsetAmount = 1;
	public float offsetAmountExtra;
	public float offetPerChar = .5f;
	
	public float animSpeedScaler = 1;

	public AnimationCurve outCurve;
	public AnimationCurve inCurve;

	public bool stopDoinIt;
	
	float lastVal;
	
	public float offsetInput;
	float startTime;
	
	public float minInput;
	void Awake() {
	}
	
	public void ForceUpdate() {
		startTime = Time.time;
		Update();
	}
	
	void OnEnable() {
		startTime = Time.time;
	}
	
	void Update() {
		
		float speed = Time.time - startTime;
		float targetval = speed*animSpeedScaler%1;
		
		// With stopDoinIt set, the component disables itself once the current cycle passes .75, at
		// the start of the rest phase.
		if (targetval > .75f && stopDoinIt) {
			enabled = false;
			return;
		}
		
		lastVal = targetval;
		for (int i = 0; i < text.text.Length; i++) {
			
			float input = speed*animSpeedScaler + offetPerChar*i + offsetInput;
			// minInput holds characters at a fixed phase until time carries them past it.
			input = Mathf.Max(input, minInput);
			text.SetOffsetForCharacter(i, 
				new Vector2(
					0, 
					GetValue(input) * (offsetAmount+offsetAmountExtra)
				)
			);

		}
		
	}
	
	public float GetValue(float input) {
		// Only the fractional phase counts: an input of 1.3 becomes .3 and evaluates outCurve at
		// 0.2.
		input %= 1;
		if (input > .25f && input < .5f) {
			return
				outCurve.Evaluate(Mathf.Lerp(0, 1, (input - .25f)/.25f));
		}
		else if (input >= .5f && input < .75f) {
			return
				-1 +
				inCurve.Evaluate(Mathf.Lerp(0, 1, (input - .5f)/.25f));
		}
		
		return 0;
	}
	
}
