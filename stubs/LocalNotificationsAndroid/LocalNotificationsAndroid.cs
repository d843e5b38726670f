// Stand-in for the Android local notifications plugin (outside code, not served): notifications are accepted and dropped.
public static class LocalNotificationsAndroid
{
    public static void ScheduleNotification(int id, int minutes, string body, string title, string sound)
    {
    }

    public static void CancelNotification(int id, int minutes, string body, string title, string sound)
    {
    }
}
