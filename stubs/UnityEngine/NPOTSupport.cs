// Stand-in for UnityEngine.NPOTSupport (Unity engine).
namespace UnityEngine
{
    public enum NPOTSupport
    {
        None
    }
}
