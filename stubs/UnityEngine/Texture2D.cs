// Stand-in for UnityEngine.Texture2D (Unity engine): an image that this player does not draw.
namespace UnityEngine
{
    public class Texture2D : Texture
    {
    }
}
