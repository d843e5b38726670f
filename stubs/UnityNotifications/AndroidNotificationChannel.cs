// Stand-in for Unity.Notifications.Android.AndroidNotificationChannel (Unity Mobile Notifications): holds what is set on it.
namespace Unity.Notifications.Android
{
    public struct AndroidNotificationChannel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Importance Importance { get; set; }
    }
}
