// Stand-in for UnityEngine.Texture (Unity engine): an image that this player does not draw.
namespace UnityEngine
{
    public class Texture : Object
    {
    }
}
