/*
 * When enabled, registers its transform as the listener that AudioLibrary uses to position
 * SoundKit sounds. It also writes its radius and pan values into SoundKit's static defaults, which
 * then apply globally.
 */
using UnityEngine;

public class AudioListenerHelper : MonoBehaviour
{
    public float innerRadius = 20f;
    public float outerRadius = 200f;
    public float panWidth = 200f;

    private void OnEnable()
    {
        AudioLibrary.audioListenerTransform = transform;
        UpdateDefaultProps();
    }

    private void UpdateDefaultProps()
    {
        SoundKit.SKSound.LISTENER_INNER_RADIUS = innerRadius;
        SoundKit.SKSound.LISTENER_OUTER_RADIUS = outerRadius;
        SoundKit.SKSound.PAN_WIDTH = panWidth;
    }
}
