// Stand-in for UnityEngine.FogMode (Unity engine): how fog thickens with distance.
namespace UnityEngine
{
    public enum FogMode
    {
        Linear = 1
    }
}
