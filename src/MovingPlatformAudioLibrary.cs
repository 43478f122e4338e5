/*
 * Asset holding the sounds a moving platform plays on start, loop, stop and impact, plus an
 * optional speed modifier that MovingPlatformAudio clones per instance.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "MovingPlatformAudio", menuName = "SplitterCritters/Moving Platform AudioLibrary", order = 5)]
public class MovingPlatformAudioLibrary : ScriptableObject
{
	public TatSoundObject startSFX;
	public TatSoundObject loopSFX;
	public TatSoundObject stopSFX;

	public TatSoundObject impactSFX;

	public bool useModifier;
	public SoundSpeedModifier speedModifier;
}
