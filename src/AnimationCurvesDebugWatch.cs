using System.Diagnostics;

/// <summary>
/// Notification display in bottom of screen used for debugging
/// </summary>
public class DebugWatch : SingletonMonoBehaviour<DebugWatch>
{
    /// <summary>
    /// Calls and their arguments are stripped from non-editor builds.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    public void AddWatch(string user, string message)
    {
    }

    [Conditional("UNITY_EDITOR")]
    public void Trace(string user, string message)
    {
    }

    [Conditional("UNITY_EDITOR")]
    public static void SpawnInstance()
    {
    }
}
