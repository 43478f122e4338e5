/*
 * Asset holding the tween settings that SceneAudio uses to fade the audio groups in and out.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "AudioFaderSettings", menuName = "SplitterCritters/AudioFaderSettings", order = 5)]
public class AudioFaderSettings : ScriptableObject
{
    public SimpleTweenSettings fadeInTween;
    public SimpleTweenSettings fadeOutTween;
}
