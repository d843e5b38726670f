// Stand-in for UnityEngine.Networking.UnityWebRequest (Unity engine): src/ only imports the namespace (its requests go through WWW).
namespace UnityEngine.Networking
{
    // Empty: no line of src/ calls a member.
    public class UnityWebRequest
    {
    }
}
