// Stand-in for GooglePlayGames.PlayGamesPlatform (Google Play Games plugin): never signed in, so every report fails.
using System;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        public void IncrementAchievement(string achievementID, int steps, Action<bool> callback)
        {
            if (callback != null)
            {
                callback(false);
            }
        }
    }
}
