// Stand-in for UnityEngine.CameraClearFlags (Unity engine): what a camera clears before it draws.
namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Color = 2,
        Depth = 3
    }
}
