// Stand-in for UnityEngine.AudioSource (Unity engine): plays nothing; holds its clip, volume, pitch and loop, and
// whether it plays: from Play until Stop or Pause, or, when it does not loop, until its clip's length has passed.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool ignoreListenerVolume;
        private bool m_Playing;
        private float m_StartTime;

        public bool isPlaying
        {
            get
            {
                if (!m_Playing || clip == null)
                {
                    return false;
                }
                return loop || (Time.unscaledTime - m_StartTime) * Mathf.Abs(pitch) < clip.length;
            }
        }

        public void Play()
        {
            m_Playing = true;
            m_StartTime = Time.unscaledTime;
        }

        public void PlayScheduled(double time)
        {
            Play();
        }

        // A one-shot plays over the source without changing what it plays.
        public void PlayOneShot(AudioClip clip)
        {
        }

        public void Pause()
        {
            m_Playing = false;
        }

        public void Stop()
        {
            m_Playing = false;
        }
    }
}
