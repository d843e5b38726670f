// Stand-in for Battlehub Runtime Handles (Battlehub.RTHandles, outside code, not served): src/ only imports the namespace.
namespace Battlehub.RTHandles
{
    // Empty: the one `using Battlehub.RTHandles;` in src/ needs the namespace to exist, and no line calls a member.
    public static class RuntimeTools
    {
    }
}
