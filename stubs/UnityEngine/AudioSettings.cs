// Stand-in for UnityEngine.AudioSettings (Unity engine): the audio clock, which runs with real time.
namespace UnityEngine
{
    public static class AudioSettings
    {
        public static double dspTime
        {
            // Unity derives this clock from the audio samples played; this stub returns
            // realtimeSinceStartup.
            get { return Time.realtimeSinceStartup; }
        }
    }
}
