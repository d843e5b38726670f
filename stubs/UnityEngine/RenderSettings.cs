// Stand-in for UnityEngine.RenderSettings (Unity engine): holds the scene's fog and ambient light; nothing is drawn.
namespace UnityEngine
{
    public static class RenderSettings
    {
        public static FogMode fogMode { get; set; }
        public static Color fogColor { get; set; }
        public static float fogDensity { get; set; }
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; }
        public static Color ambientLight { get; set; }
    }
}
