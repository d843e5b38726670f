// Stand-in for UnityEngine.SocialPlatforms.UserScope (Unity engine): whose scores a leaderboard loads.
namespace UnityEngine.SocialPlatforms
{
    public enum UserScope
    {
        Global,
        FriendsOnly
    }
}
