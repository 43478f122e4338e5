/*
 * Plays the closing sequence of a level once a set of snap lines is fully aligned. Start hides the
 * critter and separator and subscribes to three snapManager events. Step gains power a wire, shake
 * the camera and fire haptics; step losses unpower a wire. Full alignment starts AlignSequence,
 * which locks input, fades the whole object in, ramps the Rumble value up and down, swaps to
 * sliding chunks, reveals the critter, sends it to the exit and wins the level. Update turns
 * Rumble into camera shake, object shake and a sound parameter on every frame that it is above
 * zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ArtifactController : MonoBehaviour
{

	public AutoSnapLineManager snapManager;
	public List<SplittableMesh> splitObjects;
	public int newSortOrder = 20;

	public bool aligned;
	public List<Transform> separatorChunks;

	public SimpleQuad originalObject;
	public Shaker originalObjectShaker;
	public GameObject separatorContainer;

	public List<PowerWire> wires;
	public PowerWire topLeftWire;
	public PowerWire topRightWire;
	public PowerWire bottomWire;


	public ArtifactChunk topLeftChunk;
	public ArtifactChunk topRightChunk;
	public ArtifactChunk bottomChunk;

	public float chunkMoveWaitTime = 2f;

	public SuperSimpleTweenSettings fadeTween = new SuperSimpleTweenSettings(1f, GoEaseType.SineIn);


	public WalkyDude critter;
	public string critterIdleAnim = "idle_sit";
	public string critterAppearAnim = "idle_sit";
	public float critterAppearDelay = 1f;
	public TatSound critterAppearSFX;

	private TatInstance rumbleSound;

	public float dudeSpeedMultipler = 1.5f;
	public Vector3 critterPosOffset = new Vector3(0, -1, 0);

	public float critterMoveWait = 2f;
	public float chunkMoveDelay = 1f;
	public float closeUpDelay = 4f;

	public SuperSimpleTweenSettings rumbleTween;
	public SuperSimpleTweenSettings rumbleOutTween;

	public float rumbleOutWait = 1f;

	private float rumble = 0f;

	public float rumbleIntensity = 1f;
	public float rumbleObjectIntensity = 0.5f;

	public float rumbleSoundScaler = 0.75f;

	// Use this for initialization
	void Start()
	{	
		// hide critter
		critter.gameObject.SetActive(false);

		snapManager.OnFullyAligned += OnFullyAligned;
		snapManager.OnGainStepProgress += OnProgress;
		snapManager.OnLoseStepProgress += OnLoseProgress;

		// hide separator
		separatorContainer.SetActive(false);
	}

	/// <summary>
	/// Gain indices are treated as 1-based: index 2 powers wires[1], shakes the camera with
	/// strength 0.4 for 0.5, and fires a Medium haptic. Indices above 3 still shake the camera but
	/// get no haptic.
	/// </summary>
	void OnProgress (AutoSnapLineManager snapManager, int index)
	{
		if (wires.Count > index - 1) {
			var wire = wires[index - 1];
			wire.poweredByDefault = true;

			RopeCutter.RopeReactionEffects(wire.rope.settings, wire.rope.anchor.position.AddZ(-0.3f));
		}

		GameController.instance.cameraController.shaker.Shake(0.2f * index, 0.5f);

		if (index == 1) {
			Haptics.Impact(TapticPlugin.ImpactFeedback.Light);

		} else if (index == 2) {
			Haptics.Impact(TapticPlugin.ImpactFeedback.Medium);
		} else if (index == 3) {
			Haptics.Impact(TapticPlugin.ImpactFeedback.Heavy);
		}
	}

	/// <summary>
	/// Unlike OnProgress, this indexes wires with index itself, so a loss reported as index 1
	/// unpowers wires[1].
	/// </summary>
	void OnLoseProgress (AutoSnapLineManager snapManager, int index)
	{
		if (wires.Count > index) {
			var wire = wires[index];
			wire.poweredByDefault = false;
			RopeCutter.RopeReactionEffects(wire.rope.settings, wire.rope.anchor.position.AddZ(-0.3f));
		}
	}

	void OnFullyAligned (AutoSnapLineManager snapManager)
	{
		StartCoroutine(AlignSequence());
	}

	IEnumerator AlignSequence ()
	{
		// Turning the manager off first stops further progress events from changing wire power
		// while the sequence runs.
		snapManager.enabled = false;
		GameController.instance.FadeOutPauseButton();
		GameController.instance.inputSystem.SetEnabled(false);

		// disable world<>ar visibility
		foreach (var wire in wires) {
			// Each anchor is re-parented to the full-size object, so it follows that object
			// instead of its own world placement.
			wire.rope.anchor.GetComponent<WorldObject>().enabled = false;
			wire.rope.anchor.parent = originalObject.transform;
		}

		originalObject.gameObject.SetActive(true);
		originalObject.meshRenderer.sortingOrder = newSortOrder;


		// cross-fade between closeup and fullsize object
		originalObject.Alpha = 0;
		// Tweens by the property name "Alpha" from 0 to 1, and the wait below lasts exactly as
		// long as the fade.
		Go.tweenFloat(originalObject, "Alpha", 1, fadeTween.duration, fadeTween.easeType, 0);
		yield return new WaitForSeconds(fadeTween.duration);


		// hide original chunks
		foreach (var chunk in splitObjects) {
			chunk.IsVisible = false;
		}

		// unsplit chunks
		yield return StartCoroutine(GameController.instance.splitManager.UnsplitAllSequence());

		// tween rumble value
		Go.tweenFloat(this, "Rumble", 1, rumbleTween.duration, rumbleTween.easeType, 0);

		// The handle is kept so Update can drive the sound's parameter from the current rumble.
		rumbleSound = originalObject.SFXTrigger(AudioLibrary.instance.splitRumbleStart);

		// critter is here
		critter.gameObject.SetActive(true);
		critter.brent.Alpha = 0;
		// The critter's fade lasts the rumble duration plus rumbleOutWait, so it reaches full
		// opacity when the object is swapped out.
		critter.brent.TweenAlpha(1, (rumbleTween.duration + rumbleOutWait));
		critter.body.simulated = false;
		critter.blink.SetEyesClosed(true);

		// appear animation
		critter.playAnimState.PlayAnim(critterAppearAnim, true);

		// rumble stuff
		yield return new WaitForSeconds(rumbleTween.duration);

		// Only rumbleOutWait is waited here, so the ramp down may still be running while the swap
		// below happens.
		Go.tweenFloat(this, "Rumble", 0, rumbleOutTween.duration, rumbleOutTween.easeType, 0);
		yield return new WaitForSeconds(rumbleOutWait);



		// setup for zoomout
		separatorContainer.SetActive(true);

		// swap object
		originalObject.gameObject.SetActive(false);

		// reattach wires to chunk separators
		topLeftWire.transform.parent = topLeftChunk.transform;
		topRightWire.transform.parent = topRightChunk.transform;
		bottomWire.transform.parent = bottomChunk.transform;

		yield return new WaitForSeconds(critterAppearDelay);

		topLeftWire.poweredByDefault = topRightWire.poweredByDefault = bottomWire.poweredByDefault = false;

		var critOrigPos = critter.xform.position;

		yield return new WaitForSeconds(chunkMoveDelay);

		// move separator out
		StartCoroutine(topLeftChunk.SlideChunk(false));
		StartCoroutine(topRightChunk.SlideChunk(false));
		StartCoroutine(bottomChunk.SlideChunk(false));

		// wait for separator animation
		yield return new WaitForSeconds(chunkMoveWaitTime);

		yield return new WaitForSeconds(0.3f);

		// hop and look around
		critter.SFXTrigger(critterAppearSFX);
		critter.blink.SetEyesClosed(false);

		yield return new WaitForSeconds(0.3f);

		// blink
		critter.blink.BlinkNow(1.5f);

		yield return new WaitForSeconds(0.3f);

		// blink
		critter.blink.BlinkNow(1.5f);

		yield return new WaitForSeconds(0.3f);

		// blink
		critter.blink.BlinkNow(1.5f);

		// Set only after the three blinks, roughly 1.2 seconds after the chunks finish moving out.
		aligned = true;


		// critter moves toward exit
		yield return new WaitForSeconds(critterMoveWait);

		GameController.instance.numCritters = 100;

		// move critter toward defacto exit
		critter.ReachExit(GameController.instance.exitArea);
		// The fly-off runs alongside the critter's walk and is not awaited.
		StartCoroutine(GameController.instance.spaceship.FlyOffSequence(GameController.instance.spaceship.gameObject));

		yield return new WaitForSeconds(closeUpDelay);


		// slide chunks back in for closeup
		StartCoroutine(topLeftChunk.SlideChunk(true));
		StartCoroutine(topRightChunk.SlideChunk(true));
		StartCoroutine(bottomChunk.SlideChunk(true));


		yield return new WaitForSeconds(1f);
		// The level is won one second after the chunks start sliding back, whether or not they
		// have finished.
		GameController.instance.WinLevel();
	}

	/// <summary>
	/// The Go tweens in AlignSequence find this property by the string "Rumble", so renaming it
	/// breaks the rumble ramp.
	/// </summary>
	public float Rumble {
		get {
			return rumble;
		}
		set {
			rumble = value;
		}
	}

	/// <summary>
	/// With rumble 0.5 and the default intensities, the camera shakes at 0.5, the object at 0.25
	/// and the sound parameter is 0.375. At zero nothing is driven.
	/// </summary>
	void Update ()
	{
		if (rumble > 0) {
			GameController.instance.cameraController.shaker.Shake(rumble * rumbleIntensity, 0.2f);

			if (rumbleSound != null) {
				rumbleSound.InputParameter01 = rumble * rumbleSoundScaler;
			}

			// shake object less than everything else
			originalObjectShaker.Shake(rumble * rumbleObjectIntensity, 0.2f);
		}
	}


}
