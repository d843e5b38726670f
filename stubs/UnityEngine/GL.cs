// Stand-in for UnityEngine.GL (Unity engine): low-level drawing; draws nothing.
namespace UnityEngine
{
    public static class GL
    {
        public static void LoadPixelMatrix(float left, float right, float bottom, float top)
        {
        }

        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
        }
    }
}
