// Stand-in for UnityEngine.SocialPlatforms.Local (Unity engine): the social platform of this player, where no one is
// signed in: sign-in and reports answer false, loads answer empty, each a frame later as a platform answers.
using System;

namespace UnityEngine.SocialPlatforms
{
    public class Local : ISocialPlatform
    {
        private sealed class LocalUser : ILocalUser
        {
            public string userName
            {
                get { return ""; }
            }

            public string id
            {
                get { return ""; }
            }

            public Texture2D image
            {
                get { return null; }
            }

            public bool authenticated
            {
                get { return false; }
            }

            /// <summary>
            /// Sign-in always answers false here, whereas Unity's Local platform signs in a local
            /// user and answers true; it also records reports that Unity's reports answer true for.
            /// </summary>
            public void Authenticate(Action<bool> callback)
            {
                Answer(callback, false);
            }
        }

        private sealed class LocalLeaderboard : ILeaderboard
        {
            public string id { get; set; }

            public UserScope userScope { get; set; }

            public IScore[] scores
            {
                get { return new IScore[0]; }
            }

            public void LoadScores(Action<bool> callback)
            {
                Answer(callback, false);
            }
        }

        private readonly ILocalUser m_LocalUser = new LocalUser();

        public ILocalUser localUser
        {
            get { return m_LocalUser; }
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Answer(callback, false);
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            Answer(callback, false);
        }

        public void LoadAchievements(Action<IAchievement[]> callback)
        {
            Answer(callback, new IAchievement[0]);
        }

        public void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback)
        {
            Answer(callback, new IUserProfile[0]);
        }

        public ILeaderboard CreateLeaderboard()
        {
            return new LocalLeaderboard();
        }

        public void ShowAchievementsUI()
        {
        }

        public void ShowLeaderboardUI()
        {
        }

        private static void Answer<T>(Action<T> pCallback, T pValue)
        {
            if (pCallback != null)
            {
                PlayerLoop.Post(() => pCallback(pValue));
            }
        }
    }
}
