// Stand-in for Unity.Notifications.Android.Importance (Unity Mobile Notifications): a channel's importance.
namespace Unity.Notifications.Android
{
    public enum Importance
    {
        Default
    }
}
