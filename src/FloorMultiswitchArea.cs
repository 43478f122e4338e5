/*
 * Acts as a pressure switch that needs crittersRequired occupants. The covered fraction, clamped
 * to 0..1, drives how far the button top sinks, how wide the meter sprite is clipped, and how loud
 * the press sounds are. Full coverage activates the switch and anything less deactivates it. Each
 * occupant change refreshes the visuals through ShowStatus.
 */
using UnityEngine;

// pre-requsite: Before this is added, the area must be built.
public class FloorMultiswitchArea : SwitchArea {
	public SplittableMesh buttonTop;
	public Vector3 buttonPressOffset;
	public SuperSimpleTweenSettings buttonPressTween;
	Vector3 buttonTopOriginalPosition;
	public tk2dClippedSprite meterSprite;
	public SplittableMesh meterSplittableMesh;
	public int crittersRequired = 2;
	public bool playLoopWhenActive = true;

	protected void Start() {
		buttonTopOriginalPosition = buttonTop.xform.position;
		// The meter starts clipped to zero width.
		meterSprite.clipTopRight = new Vector2( 0.0f, 1.0f );
	}

	protected override void ObjectEntered( WalkyDude dude ) {
		if( enabled == false ) return;
		ShowStatus();

		// AddObject has already updated occupantList. With crittersRequired 2, one occupant gives
		// coverage 0.5 and a volume of 1.0, and two occupants give 1.0, a volume of 1.5, and
		// activation.
		float coverage = Mathf.Clamp01( occupantList.Count / (float)crittersRequired );
		buttonTop.SFXTrigger( AudioLibrary.instance.buttonEngage ).SetVolumeMultiplier( 0.5f + 1.0f * coverage );

		if( coverage >= 1.0f ) {
			Activate();
		}
	}

	protected override void ObjectExited( WalkyDude dude ) {
		if( enabled == false ) return;
		ShowStatus();

		float coverage = Mathf.Clamp01( occupantList.Count / (float)crittersRequired );
		buttonTop.SFXTrigger( AudioLibrary.instance.buttonDisengage ).SetVolumeMultiplier( 0.5f + 1.0f * coverage );

		if( coverage < 1.0f ) {
			Deactivate();
		}
	}

	void ShowStatus() {
		if( enabled == false ) return;
		// Once a staying switch is active, the visuals stay frozen at their current state.
		if( staySwitched && isActivated ) return;

		float coverage = Mathf.Clamp01( occupantList.Count / (float)crittersRequired );

		var offset = buttonPressOffset * coverage;
		if( buttonTop.movingPlatform != null ) {
			buttonTop.movingPlatform.TweenLocalOffset( offset, buttonPressTween.duration, buttonPressTween.easeType );
		}
		else {
			buttonTop.TweenPosition( buttonTopOriginalPosition + offset, buttonPressTween.duration, buttonPressTween.easeType, true );
		}

		Go.killAllTweensWithTarget( meterSprite );
		// Tweens the meter's clip width to the coverage. Each tween step resplits the meter mesh
		// so its pieces follow.
		Go.to( meterSprite, buttonPressTween.duration, Go.GetConfig.setEaseType( buttonPressTween.easeType ).vector2Prop( "clipTopRight", new Vector2( coverage, 1.0f ) ).onUpdate( meterSplittableMesh.DynamicResplit ) );
	}

	/// <summary>
	/// Visuals come from ShowStatus, so the base state display is replaced with nothing.
	/// </summary>
	protected override void ShowState( bool val ) {
	}
}
