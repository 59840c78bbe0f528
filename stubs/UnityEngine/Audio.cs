// Stand-in for the Unity engine's AudioSource and AudioClip. Plain: nothing is heard. The source keeps
// its clip, volume, pitch and loop values, and isPlaying follows Play, Pause and Stop.
namespace UnityEngine
{
    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        bool m_Playing;

        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool playOnAwake = true;

        public bool isPlaying { get { return m_Playing; } }

        public void Play()
        {
            m_Playing = true;
        }

        public void Pause()
        {
            m_Playing = false;
        }

        public void Stop()
        {
            m_Playing = false;
        }

        // A one-shot sound leaves the source's own clip and state as they are.
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
        }
    }
}
