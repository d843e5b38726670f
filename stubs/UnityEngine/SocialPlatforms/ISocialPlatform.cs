// Stand-in for UnityEngine.SocialPlatforms.ISocialPlatform (Unity engine): a social platform, as Social.Active.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }

        void ReportProgress(string achievementID, double progress, Action<bool> callback);

        void ReportScore(long score, string board, Action<bool> callback);

        void LoadAchievements(Action<IAchievement[]> callback);

        void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback);

        ILeaderboard CreateLeaderboard();

        void ShowAchievementsUI();

        void ShowLeaderboardUI();
    }
}
