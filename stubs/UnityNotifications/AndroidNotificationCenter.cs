// Stand-in for Unity.Notifications.Android (Unity Mobile Notifications): accepts channels and notifications and drops them.
namespace Unity.Notifications.Android
{
    public static class AndroidNotificationCenter
    {
        public static void RegisterNotificationChannel(AndroidNotificationChannel channel)
        {
        }

        public static void SendNotification(AndroidNotification notification, string channelId)
        {
        }

        public static void CancelAllNotifications()
        {
        }
    }
}
