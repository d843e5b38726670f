// Stand-in for Full Inspector (outside code, not served): src/ only imports the namespace.
namespace FullInspector
{
    // Empty: the `using FullInspector;` lines in src/ need the namespace to exist, and no line uses a member of it.
    public abstract class BaseBehavior : UnityEngine.MonoBehaviour
    {
    }
}
