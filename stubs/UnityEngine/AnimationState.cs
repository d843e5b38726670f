// Stand-in for UnityEngine.AnimationState (Unity engine): a clip's state in an Animation: its wrap mode, speed and time,
// and whether it plays: from Play until Stop, or, when it does not loop, until its time passes the clip's length.
using System;

namespace UnityEngine
{
    [Serializable]
    public class AnimationState
    {
        internal Animation m_Animation;
        internal string m_Name;
        internal AnimationClip m_Clip;
        internal bool m_Playing;
        // Time.time at which time was 0; a queued state starts in the future.
        internal float m_StartTime;
        private float m_StoppedTime;
        public WrapMode wrapMode;
        public float speed = 1f;

        public AnimationClip clip
        {
            get { return m_Clip; }
        }

        public string name
        {
            get { return m_Name; }
        }

        public float length
        {
            get { return m_Clip != null ? m_Clip.length : 0f; }
        }

        public float time
        {
            get { return m_Playing ? (Time.time - m_StartTime) * speed : m_StoppedTime; }
            set
            {
                m_StoppedTime = value;
                m_StartTime = speed != 0f ? Time.time - value / speed : Time.time;
            }
        }

        internal bool Loops
        {
            get
            {
                WrapMode lMode = wrapMode != WrapMode.Default ? wrapMode : m_Animation != null ? m_Animation.wrapMode : WrapMode.Default;
                return lMode == WrapMode.Loop || lMode == WrapMode.PingPong || lMode == WrapMode.ClampForever;
            }
        }

        internal bool IsPlaying
        {
            get { return m_Playing && (Loops || speed == 0f || time < length); }
        }

        internal void Play(float pStartTime)
        {
            m_Playing = true;
            m_StartTime = pStartTime;
        }

        internal void Stop()
        {
            m_Playing = false;
            m_StoppedTime = 0f;
        }

        // When the state ends if it plays now and does not loop.
        internal float EndTime
        {
            get { return m_StartTime + (speed != 0f ? length / Math.Abs(speed) : 0f); }
        }
    }
}
