// Stand-in for UnityEngine.Time (Unity engine): the clock that PlayerLoop.Step moves on; the real time also moves on with
// the work done inside a frame, as the loaders that share out their work by it expect.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        private static float s_TimeScale = 1f;
        private static float s_RealtimeAtStep;
        private static readonly Stopwatch s_SinceStep = Stopwatch.StartNew();

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup
        {
            get { return s_RealtimeAtStep + (float)s_SinceStep.Elapsed.TotalSeconds; }
        }
        public static float timeSinceLevelLoad { get; private set; }
        public static float fixedTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; private set; }

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = value; }
        }

        internal static void Advance(float pDeltaTime)
        {
            unscaledDeltaTime = pDeltaTime;
            deltaTime = pDeltaTime * s_TimeScale;
            time += deltaTime;
            fixedTime = time;
            timeSinceLevelLoad += deltaTime;
            unscaledTime += pDeltaTime;
            s_RealtimeAtStep = realtimeSinceStartup + pDeltaTime;
            s_SinceStep.Restart();
            frameCount++;
        }

        internal static void OnLevelLoaded()
        {
            timeSinceLevelLoad = 0f;
        }

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = s_RealtimeAtStep = timeSinceLevelLoad = fixedTime = 0f;
            s_SinceStep.Restart();
            frameCount = 0;
            s_TimeScale = 1f;
        }
    }
}
