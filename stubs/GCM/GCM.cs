// Stand-in for the Google Cloud Messaging plugin (outside code, not served): push notifications are accepted and dropped,
// so no registration, message or error ever comes back.
using System;
using System.Collections.Generic;

public static class GCM
{
    public static void Initialize()
    {
    }

    public static void SetNotificationsEnabled(bool enabled)
    {
    }

    public static void Register(string senderId)
    {
    }

    public static void ShowToast(string message)
    {
    }

    public static void SetErrorCallback(Action<string> callback)
    {
    }

    public static void SetMessageCallback(Action<Dictionary<string, object>> callback)
    {
    }

    public static void SetRegisteredCallback(Action<string> callback)
    {
    }

    public static void SetUnregisteredCallback(Action<string> callback)
    {
    }

    public static void SetDeleteMessagesCallback(Action<int> callback)
    {
    }
}
