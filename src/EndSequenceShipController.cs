/*
 * Relays end-sequence events to the spaceship: start audio and the flying animation, play the
 * landing animation, then stop audio and play the landing bounce.
 */
using UnityEngine;

public class EndSequenceShipController : MonoBehaviour {

	public Spaceship spaceship;

	public void Begin () 
	{
		spaceship.ToggleShipAudio(true);
		spaceship.spineAnim.PlayAnimation("flying");
	}

	public void OnStartLanding () 
	{
		spaceship.LandingAnim();
	}

	public void OnDoneLanding () 
	{
		spaceship.ToggleShipAudio(false);
		spaceship.LandingBounceAnim();
	}
}
