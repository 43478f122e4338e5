/*
 * Blinks a Spine skeleton and/or tk2d sprite between color and normalColor. SetData sets one
 * target and flashes at once. Update then alternates: flashHold seconds in color, then interval
 * seconds in normalColor, repeating. Each SetData overload leaves the other target field as it
 * was.
 */
using UnityEngine;
using Spine.Unity;

public class Flasher : MonoBehaviour {
	public Color normalColor = Color.white;
	public Color color;
	public float interval = 0.2f;
	public float flashHold = 0.1f;

	public SkeletonAnimation target;
	public tk2dBaseSprite targetSprite;

	/// <summary>
	/// At most one of these is positive: timeTilFlash counts down the normal-color gap,
	/// flashLifetime the flash.
	/// </summary>
	float timeTilFlash;
	float flashLifetime;

	public void SetData(Color c, SkeletonAnimation target, float interval, float flashHold) {
		this.target = target;
		color = c;
		this.interval = interval;
		this.flashHold = flashHold;
		timeTilFlash = 0f;

		// just test by flashing now.
		Flash();
	}

	public void SetData(Color c, tk2dBaseSprite target, float interval, float flashHold) {
		this.targetSprite = target;
		color = c;
		this.interval = interval;
		this.flashHold = flashHold;
		timeTilFlash = 0f;
		
		// just test by flashing now.
		Flash();
	}

	/// <summary>
	/// Example: interval 0.2 and flashHold 0.1 give 0.1 s of flash, then 0.2 s of normal color.
	/// With flashHold 0, neither branch runs and the flash color stays.
	/// </summary>
	void Update () {
		if (timeTilFlash > 0f) {
			timeTilFlash -= Time.deltaTime;
			if (timeTilFlash <= 0f) {
				timeTilFlash = 0f;
				Flash();
			}
		} else if (flashLifetime > 0f) {
			flashLifetime -= Time.deltaTime;
			if (flashLifetime < 0f) {
				flashLifetime = 0f;
				ResetFlash();
			}
		}
	}

	void Flash() {
		if (target != null) {
			target.Skeleton.SetColor(color);
		}
		if (targetSprite != null) {
			targetSprite.color = color;
		}
		flashLifetime = flashHold;
	}

	void ResetFlash() {
		if (target != null) {
			target.Skeleton.SetColor(normalColor);
		}
		if (targetSprite != null) {
			targetSprite.color = normalColor;
		}
		timeTilFlash = interval;
	}
}
