// Stand-in for the Unity engine: audio clips, sources and listeners (state kept, nothing sounds).
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; set; }
    }

    public sealed class AudioSource : Behaviour
    {
        bool playing;
        double startedAt;

        public AudioClip clip { get; set; }
        public float time { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public float panStereo { get; set; }
        public bool loop { get; set; }

        /// <summary>
        /// Pitch is not applied in this stub, so playback lasts clip.length at any pitch, unlike
        /// Unity.
        /// </summary>
        public bool isPlaying => playing && (loop || clip == null || Time.rt - startedAt + time < clip.length);

        public void Play() { playing = true; startedAt = Time.rt; }
        public void Stop() { playing = false; time = 0; }
    }

    public sealed class AudioListener : Behaviour { }
}
