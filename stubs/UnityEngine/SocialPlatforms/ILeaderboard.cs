// Stand-in for UnityEngine.SocialPlatforms.ILeaderboard (Unity engine): a leaderboard of the social platform.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface ILeaderboard
    {
        void LoadScores(Action<bool> callback);

        string id { get; set; }

        UserScope userScope { get; set; }

        IScore[] scores { get; }
    }
}
