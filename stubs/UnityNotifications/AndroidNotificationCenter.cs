// Stand-in for Unity.Notifications.Android (Unity Mobile Notifications): accepts channels, and logs the notifications that
// it is given and their cancelling; it shows none.
using UnityEngine;

namespace Unity.Notifications.Android
{
    public static class AndroidNotificationCenter
    {
        public static void RegisterNotificationChannel(AndroidNotificationChannel channel)
        {
        }

        public static void SendNotification(AndroidNotification notification, string channelId)
        {
            Debug.Log("Notification scheduled on " + channelId + " for " + notification.FireTime.ToString("yyyy-MM-dd HH:mm") + ": " + notification.Title);
        }

        public static void CancelAllNotifications()
        {
            Debug.Log("Notifications cancelled");
        }
    }
}
