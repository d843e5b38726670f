// EvneDor leaderboards (the maker's own code, missing from the first commit): asks for a leaderboard.
using System.Collections.Generic;

namespace EvneDor.Leaderboards.Standard
{
    // Answered with a GetLeaderboardResponse: the rows of LeaderboardKey around the user, UserBuffer either side.
    public class GetLeaderboard : FuzzNetRequest
    {
        public string LeaderboardKey;
        public int UserBuffer;
        public bool Ascending;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.Leaderboards.Standard.GetLeaderboard";
            json["LeaderboardKey"] = LeaderboardKey;
            json["UserBuffer"] = UserBuffer;
            json["Ascending"] = Ascending;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            LeaderboardKey = json.GetValueOrDefault<string>("LeaderboardKey");
            UserBuffer = (int)json.GetValueOrDefault<long>("UserBuffer");
            Ascending = json.GetValueOrDefault<bool>("Ascending");
            base.Deserialise(json);
        }
    }
}
