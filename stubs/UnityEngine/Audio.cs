// Stand-in for the Unity engine's AudioSource, AudioClip and AudioListener (UnityEngine), written for this game's
// scripts. Plain state, no sound.
namespace UnityEngine
{
    // A blank placeholder clip.
    public class AudioClip : Object
    {
        public float length => 0f;
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }

    public class AudioSource : Behaviour
    {
        bool m_Playing;
        float m_Start;

        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public bool ignoreListenerVolume;

        // Play starts the clip when one is set; Stop ends it. A clip that does not loop ends after its length
        // (placeholder clips are empty: playing for the frame of Play only).
        public bool isPlaying => m_Playing && clip != null && (loop || Time.realtimeSinceStartup <= m_Start + clip.length);
        public void Play() { m_Playing = clip != null; m_Start = Time.realtimeSinceStartup; }
        public void Stop() => m_Playing = false;
        public void PlayOneShot(AudioClip clip) { }
    }
}
