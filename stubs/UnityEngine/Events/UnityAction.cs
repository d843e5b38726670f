// Stand-in for UnityEngine.Events.UnityAction (Unity engine): src/ only imports the namespace, and no line calls a member.
namespace UnityEngine.Events
{
    public delegate void UnityAction();
}
