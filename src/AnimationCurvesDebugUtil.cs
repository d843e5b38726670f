using System;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

public static class DebugUtil
{
    // ENABLE THIS TO OVERRIDE ENABLED STATE
    public static bool enabled { get { return false; } }

    [Conditional("DEBUG")]
    public static void Assert(bool condition, string message = "", Object context = null)
    {
    }

    /// <summary>
    /// On failure it logs the exception's message with the context object and then throws that same
    /// exception, so execution stops at the assert.
    /// </summary>
    [Conditional("DEBUG")]
    public static void Assert(bool condition, Exception failureException, Object context)
    {
        if (!condition)
        {
            Debug.LogError("Assert Failed: " + failureException.Message, context);
            throw failureException;
        }
    }

    [Conditional("DEBUG")]
    public static void AssertLog(bool condition, string message, Object context = null)
    {
        if (!condition)
        {
            Debug.LogError("AssertLog Failed: " + message, context);
        }
    }

    [Conditional("LOGLEVEL_INFO")]
    public static void Log(string message, Object context = null)
    {
        Debug.Log(message, context);
    }

    /// <summary>
    /// Two Conditional attributes act as an OR: the call is kept if either symbol is defined.
    /// </summary>
    [Conditional("LOGLEVEL_INFO")]
    [Conditional("LOGLEVEL_WARNING")]
    public static void LogWarning(string message, Object context = null)
    {
        Debug.LogWarning(message, context);
    }

    public static void LogError(string message, Object context = null)
    {
        Debug.LogError(message, context);
    }

    [Conditional("DEBUG")]
    public static void Assert(this GameObject go, bool condition, string msg = "", Object context = null)
    {
    }

    [Conditional("DEBUG")]
    public static void Assert(this Component component, bool condition, string msg = "", Object context = null)
    {
    }

    [Conditional("DEBUG")]
    public static void Todo(string message = "")
    {
        throw new Exception("TODO " + message);
    }

    [Conditional("DEBUG")]
    public static void Todo(bool condition, string message)
    {
    }

}
