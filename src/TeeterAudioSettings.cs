/*
 * Asset holding a teeter sound together with the scale, smoothing time and speed limit values that
 * a teeter component reads.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "TeeterAudioSettings", menuName = "SplitterCritters/TeeterAudioSettings", order = 5)]
public class TeeterAudioSettings : ScriptableObject
{
    public TatSoundObject audio;

    public float scaler = 1f;

    [Tooltip("When the platform has no dudes on it, it will have this scaler applied.")]
    public float emptyScaler = .5f;

    public float smoothTime = .5f;
    public float maxSpeed = .1f;

}
