// Stand-in for UnityEngine.Time (Unity engine): the clock that PlayerLoop.Step moves on.
namespace UnityEngine
{
    public static class Time
    {
        private static float s_TimeScale = 1f;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        private static float s_Stepped;
        private static readonly System.Diagnostics.Stopwatch s_Clock = System.Diagnostics.Stopwatch.StartNew();

        // The stepped frames' time plus the real time spent: it moves on within a frame too, as the game's yield timers need.
        public static float realtimeSinceStartup
        {
            get { return s_Stepped + (float)s_Clock.Elapsed.TotalSeconds; }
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
            // No maximumDeltaTime cap is applied here, unlike Unity.
            deltaTime = pDeltaTime * s_TimeScale;
            time += deltaTime;
            // fixedTime follows time on each frame here, whereas Unity moves it in steps of
            // fixedDeltaTime.
            fixedTime = time;
            timeSinceLevelLoad += deltaTime;
            unscaledTime += pDeltaTime;
            s_Stepped += pDeltaTime;
            frameCount++;
        }

        internal static void OnLevelLoaded()
        {
            timeSinceLevelLoad = 0f;
        }

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = s_Stepped = timeSinceLevelLoad = fixedTime = 0f;
            s_Clock.Restart();
            frameCount = 0;
            s_TimeScale = 1f;
        }
    }
}
