// Stand-in for WellFired uSequencer (outside code, not served): a cutscene that holds its running time and plays nothing.
using UnityEngine;

namespace WellFired
{
    public class USSequencer : MonoBehaviour
    {
        public float RunningTime { get; set; }

        public void Play()
        {
        }

        public void Pause()
        {
        }

        // Stopping rewinds the cutscene.
        public void Stop()
        {
            RunningTime = 0f;
        }
    }
}
