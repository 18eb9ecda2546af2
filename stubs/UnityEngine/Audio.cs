// Stand-in for the Unity engine: audio, inert (sources keep what is set, the volume within 0..1 as Unity does, and play nothing).
namespace UnityEngine
{
    public enum AudioRolloffMode { Linear = 1 }

    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    public class AudioSource : Behaviour
    {
        public bool bypassEffects { get; set; }
        public AudioClip clip { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public bool isPlaying { get; private set; }
        public bool loop { get; set; }
        public float maxDistance { get; set; } = 500f;
        public float minDistance { get; set; } = 1f;
        public bool mute { get; set; }
        public float panStereo { get; set; }
        public float pitch { get; set; } = 1f;
        public bool playOnAwake { get; set; } = true;
        public int priority { get; set; } = 128;
        public AudioRolloffMode rolloffMode { get; set; }
        public float spatialBlend { get; set; }
        public float spread { get; set; }
        public float volume { get { return vol; } set { vol = Mathf.Clamp01(value); } }
        float vol = 1f;

        /// <summary>
        /// isPlaying stays true until Stop, unlike Unity, where a non-looping clip ends by itself.
        /// </summary>
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }

    public class AnimationCurve
    {
        /// <summary>
        /// Always 0 here; Unity evaluates the curve's keys at time.
        /// </summary>
        public float Evaluate(float time) { return 0f; }
    }
}
