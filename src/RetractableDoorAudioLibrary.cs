/*
 * Asset grouping a door's movement sound, the sounds for finishing opening and closing, and an
 * input value for the movement sound, 0.5 by default.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "RetractableDoorAudioLibrary", menuName = "SplitterCritters/RetractableDoorAudioLibrary", order = 5)]
public class RetractableDoorAudioLibrary : ScriptableObject
{
	public TatSoundObject movementSound;
	public TatSoundObject openCompleteSound;
	public TatSoundObject closeCompleteSound;
	public float movementSoundInput = 0.5f;
}
