// Stand-in for PathologicalGames PoolManager (outside code, not served): src/ only imports the namespace.
namespace PathologicalGames
{
    // Empty: the one `using PathologicalGames;` in src/ needs the namespace to exist, and no line calls a member.
    public static class PoolManager
    {
    }
}
