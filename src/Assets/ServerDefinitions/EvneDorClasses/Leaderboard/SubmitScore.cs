// EvneDor leaderboards (the maker's own code, missing from the first commit): sends a score to a leaderboard.
using System.Collections.Generic;

namespace EvneDor.Leaderboards.Standard
{
    // The base of the game's LeaderboardOverride.SubmitScore and of SubmitChallengeLeaderboardEntry.
    public class SubmitScore : FuzzNetRequest
    {
        public int Score;
        public string LeaderboardKey;
        public bool Ascending;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.Leaderboards.Standard.SubmitScore";
            json["Score"] = Score;
            json["LeaderboardKey"] = LeaderboardKey;
            json["Ascending"] = Ascending;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            Score = (int)json.GetValueOrDefault<long>("Score");
            LeaderboardKey = json.GetValueOrDefault<string>("LeaderboardKey");
            Ascending = json.GetValueOrDefault<bool>("Ascending");
            base.Deserialise(json);
        }
    }
}
