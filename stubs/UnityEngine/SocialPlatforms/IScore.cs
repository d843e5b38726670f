// Stand-in for UnityEngine.SocialPlatforms.IScore (Unity engine): a score on a leaderboard of the social platform.
namespace UnityEngine.SocialPlatforms
{
    public interface IScore
    {
        long value { get; }

        string userID { get; }

        string leaderboardID { get; }
    }
}
