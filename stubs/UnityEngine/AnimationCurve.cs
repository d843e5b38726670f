// Stand-in for UnityEngine.AnimationCurve (Unity engine): replacement math that does the real work.
using System;

namespace UnityEngine
{
    // Keys sorted by time, joined by cubic Hermite segments built from the keys' tangents.
    [Serializable]
    public class AnimationCurve
    {
        private Keyframe[] m_Keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public AnimationCurve()
        {
            m_Keys = new Keyframe[0];
        }

        public WrapMode preWrapMode { get; set; } = WrapMode.ClampForever;

        public WrapMode postWrapMode { get; set; } = WrapMode.ClampForever;

        // A copy of the keys; setting sorts them by time.
        public Keyframe[] keys
        {
            get { return (Keyframe[])m_Keys.Clone(); }
            set
            {
                Keyframe[] copy = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
                // Stable sort, so keys at equal times keep their order.
                int[] order = new int[copy.Length];
                float[] times = new float[copy.Length];
                for (int i = 0; i < copy.Length; i++)
                {
                    order[i] = i;
                    times[i] = copy[i].time;
                }
                Array.Sort(order, (p, q) =>
                {
                    int c = times[p].CompareTo(times[q]);
                    return c != 0 ? c : p.CompareTo(q);
                });
                m_Keys = new Keyframe[copy.Length];
                for (int i = 0; i < copy.Length; i++)
                {
                    m_Keys[i] = copy[order[i]];
                }
            }
        }

        public Keyframe this[int index]
        {
            get { return m_Keys[index]; }
        }

        public int length
        {
            get { return m_Keys.Length; }
        }

        public float Evaluate(float time)
        {
            int count = m_Keys.Length;
            if (count == 0)
            {
                return 0f;
            }
            if (count == 1)
            {
                return m_Keys[0].value;
            }

            float start = m_Keys[0].time;
            float end = m_Keys[count - 1].time;
            float span = end - start;
            if (time < start)
            {
                time = Wrap(time, start, span, preWrapMode);
            }
            else if (time > end)
            {
                time = Wrap(time, start, span, postWrapMode);
            }
            if (time <= start)
            {
                return m_Keys[0].value;
            }
            if (time >= end)
            {
                return m_Keys[count - 1].value;
            }

            // Last key at or before time (binary search).
            int lo = 0;
            int hi = count - 1;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) / 2;
                if (m_Keys[mid].time <= time)
                {
                    lo = mid;
                }
                else
                {
                    hi = mid;
                }
            }
            return EvaluateSegment(m_Keys[lo], m_Keys[hi], time);
        }

        // Sets both tangents of a key to a blend of the slopes to its neighbours;
        // weight 0 averages them, 1 takes the left slope, -1 the right one.
        public void SmoothTangents(int index, float weight)
        {
            int count = m_Keys.Length;
            if (count < 2 || index < 0 || index >= count)
            {
                return;
            }
            float slope;
            if (index == 0)
            {
                slope = Slope(m_Keys[0], m_Keys[1]);
            }
            else if (index == count - 1)
            {
                slope = Slope(m_Keys[count - 2], m_Keys[count - 1]);
            }
            else
            {
                float left = Slope(m_Keys[index - 1], m_Keys[index]);
                float right = Slope(m_Keys[index], m_Keys[index + 1]);
                slope = (1f + weight) * 0.5f * left + (1f - weight) * 0.5f * right;
            }
            m_Keys[index].inTangent = slope;
            m_Keys[index].outTangent = slope;
        }

        private static float Slope(Keyframe a, Keyframe b)
        {
            float dt = b.time - a.time;
            return dt > 0f ? (b.value - a.value) / dt : 0f;
        }

        // Maps a time outside [start, start + span] back into it.
        private static float Wrap(float time, float start, float span, WrapMode mode)
        {
            if (span <= 0f)
            {
                return start;
            }
            switch (mode)
            {
                case WrapMode.Loop:
                    return start + Mathf.Repeat(time - start, span);
                case WrapMode.PingPong:
                    float t = Mathf.Repeat(time - start, span * 2f);
                    return start + (t > span ? span * 2f - t : t);
                default:
                    return Mathf.Clamp(time, start, start + span);
            }
        }

        // Cubic Hermite between two keys; an infinite tangent makes the segment a step holding a's value.
        private static float EvaluateSegment(Keyframe a, Keyframe b, float time)
        {
            float dt = b.time - a.time;
            if (dt <= 0f)
            {
                return b.value;
            }
            // Only each key's time, value and tangents are read, so a key's tangent weights play
            // no part and weighted keys are evaluated as plain Hermite here, unlike Unity, which
            // uses those weights to shape a weighted segment.
            float m0 = a.outTangent;
            float m1 = b.inTangent;
            if (float.IsInfinity(m0) || float.IsInfinity(m1))
            {
                return a.value;
            }
            float s = (time - a.time) / dt;
            float s2 = s * s;
            float s3 = s2 * s;
            float h00 = 2f * s3 - 3f * s2 + 1f;
            float h10 = s3 - 2f * s2 + s;
            float h01 = -2f * s3 + 3f * s2;
            float h11 = s3 - s2;
            return h00 * a.value + h10 * dt * m0 + h01 * b.value + h11 * dt * m1;
        }
    }
}
