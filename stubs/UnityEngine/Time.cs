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
        public static float realtimeSinceStartup { get; private set; }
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
            realtimeSinceStartup += pDeltaTime;
            frameCount++;
        }

        internal static void OnLevelLoaded()
        {
            timeSinceLevelLoad = 0f;
        }

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = realtimeSinceStartup = timeSinceLevelLoad = fixedTime = 0f;
            frameCount = 0;
            s_TimeScale = 1f;
        }
    }
}
