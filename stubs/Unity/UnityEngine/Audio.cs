// Stand-in for Unity's audio (AudioSource, AudioListener): no sound, keeps what the code sets.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        bool playing;
        public AudioClip clip { get; set; }
        public bool mute { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        /// <summary>No sound: only a looping clip stays playing (a blank clip has no length).</summary>
        public bool isPlaying { get { return playing && loop && clip != null; } }
        public void Play() { playing = true; }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }

    public static class AudioListener
    {
        public static bool pause { get; set; }
        public static float volume { get; set; } = 1f;
    }
}
