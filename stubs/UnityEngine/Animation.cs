// Stand-in for UnityEngine.Animation (Unity engine): plays nothing; holds its clips' states and which of them play.
// Playing a state stops the others (all are on one layer); a queued state starts when the playing ones end.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animation : Behaviour
    {
        public AnimationClip clip;
        public WrapMode wrapMode;
        private List<AnimationState> m_States = new List<AnimationState>();

        public AnimationState this[string name]
        {
            get
            {
                foreach (AnimationState lState in m_States)
                {
                    if (lState.m_Name == name)
                    {
                        return lState;
                    }
                }
                return null;
            }
        }

        public bool isPlaying
        {
            get { return m_States.Exists(lState => lState.IsPlaying); }
        }

        public bool IsPlaying(string name)
        {
            AnimationState lState = this[name];
            return lState != null && lState.IsPlaying;
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            AnimationState lState = this[newName];
            if (lState == null)
            {
                lState = new AnimationState { m_Animation = this, m_Name = newName };
                m_States.Add(lState);
            }
            lState.m_Clip = clip;
        }

        // The default clip's state, made when first wanted.
        private AnimationState DefaultState()
        {
            if (clip == null)
            {
                return null;
            }
            if (this[clip.name] == null)
            {
                AddClip(clip, clip.name);
            }
            return this[clip.name];
        }

        public bool Play()
        {
            AnimationState lState = DefaultState();
            return lState != null && Play(lState.m_Name);
        }

        public bool Play(string animation)
        {
            return Play(animation, PlayMode.StopAll);
        }

        public bool Play(string animation, PlayMode mode)
        {
            AnimationState lState = this[animation];
            if (lState == null)
            {
                return false;
            }
            // A state that already plays goes on; the others stop.
            bool lPlaying = lState.IsPlaying;
            foreach (AnimationState lOther in m_States)
            {
                if (lOther != lState)
                {
                    lOther.Stop();
                }
            }
            if (!lPlaying)
            {
                lState.Play(Time.time);
            }
            return true;
        }

        public void CrossFade(string animation, float fadeLength)
        {
            // Nothing fades here: the clip starts at once, where Unity blends it in over
            // fadeLength.
            Play(animation);
        }

        public AnimationState PlayQueued(string animation)
        {
            AnimationState lState = this[animation];
            if (lState == null)
            {
                return null;
            }
            float lStart = Time.time;
            foreach (AnimationState lOther in m_States)
            {
                if (lOther != lState && lOther.IsPlaying && !lOther.Loops)
                {
                    lStart = Mathf.Max(lStart, lOther.EndTime);
                }
            }
            // The named state itself is set to start when the last playing non-looping state ends,
            // while Unity plays a new copy of the state.
            lState.Play(lStart);
            return lState;
        }

        public AnimationState CrossFadeQueued(string animation, float fadeLength)
        {
            // Nothing fades here, while Unity blends the queued copy in over fadeLength.
            return PlayQueued(animation);
        }

        public void Stop()
        {
            foreach (AnimationState lState in m_States)
            {
                lState.Stop();
            }
        }

        public void Stop(string name)
        {
            this[name]?.Stop();
        }

        public void Rewind()
        {
            foreach (AnimationState lState in m_States)
            {
                lState.time = 0f;
            }
        }

        // Nothing is posed in this player.
        public void Sample()
        {
        }
    }
}
