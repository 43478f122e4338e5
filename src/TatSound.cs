/*
 * Concrete asset form of TatSoundObject, creatable from the Tat/Sound menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "TatSound", menuName = "Tat/Sound", order = 1)]
public class TatSound : TatSoundObject {
}
