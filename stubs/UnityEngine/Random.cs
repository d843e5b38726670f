// Stand-in for UnityEngine.Random (Unity engine): replacement math that does the real work.
using System;

namespace UnityEngine
{
    // Global generator backed by System.Random; the same seed gives the same sequence.
    public static class Random
    {
        private static int s_Seed = Environment.TickCount;
        private static System.Random s_Generator = new System.Random(s_Seed);

        public static int seed
        {
            get { return s_Seed; }
            set { InitState(value); }
        }

        public static void InitState(int seed)
        {
            s_Seed = seed;
            s_Generator = new System.Random(seed);
        }

        // Uniform in [0, 1], both ends included.
        public static float value
        {
            get { return s_Generator.Next(0, (1 << 24) + 1) / (float)(1 << 24); }
        }

        // Uniform in [min, max], both ends included.
        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        // Uniform in [min, max); if max < min, in (max, min]; min when they are equal.
        public static int Range(int min, int max)
        {
            if (min < max)
            {
                return (int)(min + (long)(s_Generator.NextDouble() * ((long)max - min)));
            }
            if (min > max)
            {
                return (int)(min - (long)(s_Generator.NextDouble() * ((long)min - max)));
            }
            return min;
        }

        // Uniform point inside (or on) the sphere of radius 1.
        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 p = new Vector3(value * 2f - 1f, value * 2f - 1f, value * 2f - 1f);
                    if (p.sqrMagnitude <= 1f)
                    {
                        return p;
                    }
                }
            }
        }
    }
}
