// Stand-in for UnityEngine.PlayMode (Unity engine): which animations stop when one is played.
namespace UnityEngine
{
    public enum PlayMode
    {
        StopAll = 4
    }
}
