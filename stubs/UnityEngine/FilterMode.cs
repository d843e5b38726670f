// Stand-in for UnityEngine.FilterMode (Unity engine): how a texture is sampled.
namespace UnityEngine
{
    public enum FilterMode
    {
        Trilinear = 2
    }
}
