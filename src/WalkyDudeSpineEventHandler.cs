/*
 * Turns Spine animation events on a critter's skeleton into sounds. It subscribes in Start, and on
 * a chomp or footstep event plays the matching sound from the critter's sound config, playing
 * footsteps only while the critter is grounded and on screen.
 */
using UnityEngine;
using Spine.Unity;
using Spine;


public class WalkyDudeSpineEventHandler : MonoBehaviour
{
	public SkeletonAnimation spineAnim;
	public WalkyDude dude;
	public bool debugPrintEvents;
	public bool ignoreEvents;

    void Start ()
	{
		spineAnim.state.Event += OnSpineEvent;
	}

	void OnSpineEvent (AnimationState state, int trackIndex, Spine.Event e)
	{
		if (ignoreEvents) {
			return;
		}
		string eventName = e.Data.Name;

		if (eventName.EqualsFast("chomp")) {

			if (dude.IsOnscreen) {
                AudioLibraryExtensions.SFXTrigger(spineAnim, dude.soundConfig.chompSmall);
			}
		}
		else if (eventName.EqualsFast("footstep")) {
			if (dude != null && dude.isOnGround && dude.IsOnscreen) {
                AudioLibraryExtensions.SFXTrigger(spineAnim, dude.soundConfig.footstep);
			}
		}

	}
	
}
