// Stand-in for Unity.Notifications.Android.AndroidNotification (Unity Mobile Notifications): holds what is set on it.
using System;

namespace Unity.Notifications.Android
{
    public struct AndroidNotification
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public DateTime FireTime { get; set; }
        public string SmallIcon { get; set; }
        public string LargeIcon { get; set; }
    }
}
