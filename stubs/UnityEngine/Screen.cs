// Stand-in for UnityEngine.Screen (Unity engine): a phone's portrait screen.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; } = 1080;

        public static int height { get; } = 1920;

        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }
}
