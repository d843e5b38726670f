// Stand-in for UnityEngine.TextureFormat (Unity engine): how a texture's pixels are stored.
namespace UnityEngine
{
    public enum TextureFormat
    {
        ARGB32 = 5,
        RGB565 = 7
    }
}
