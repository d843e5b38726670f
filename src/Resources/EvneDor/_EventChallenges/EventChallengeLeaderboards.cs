/*
 * Extends the standard score-submission and leaderboard-fetch messages with an integer challenge
 * id, and converts each to and from a string-keyed dictionary. Each SerialiseMembers lets the base
 * write first and then sets $classname and the fields, so the values written here replace any the
 * base wrote under the same keys. Each Deserialise reads its fields first and calls the base last.
 */
using EvneDor.Leaderboards.Standard;
using System.Collections.Generic;

namespace EvneDor.MiderelTrollRace2.EventChallengeLeaderboards
{
    public class SubmitChallengeLeaderboardEntry : SubmitScore
    {
        public int ChallengeId;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            // The literal repeats this class's namespace and name and is not derived from them, so
            // it must be edited by hand if either is renamed.
            json["$classname"] = "EvneDor.MiderelTrollRace2.EventChallengeLeaderboards.SubmitChallengeLeaderboardEntry";
            json["ChallengeId"] = ChallengeId;
            // Score, LeaderboardKey and Ascending are inherited from SubmitScore and are written
            // again here, after the base call.
            json["Score"] = Score;
            json["LeaderboardKey"] = LeaderboardKey;
            json["Ascending"] = Ascending;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            // Numbers are read as long and narrowed to int; in the default unchecked context a
            // value beyond int range keeps only its low 32 bits.
            ChallengeId = (int)json.GetValueOrDefault<long>("ChallengeId");
            Score = (int)json.GetValueOrDefault<long>("Score");
            LeaderboardKey = json.GetValueOrDefault<string>("LeaderboardKey");
            Ascending = json.GetValueOrDefault<bool>("Ascending");
            base.Deserialise(json);
        }
    }
    
    
    public class GetChallengeLeaderboard : GetLeaderboard
    {
        public int ChallengeId;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.MiderelTrollRace2.EventChallengeLeaderboards.GetChallengeLeaderboard";
            json["ChallengeId"] = ChallengeId;
            json["LeaderboardKey"] = LeaderboardKey;
            json["UserBuffer"] = UserBuffer;
            json["Ascending"] = Ascending;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            ChallengeId = (int)json.GetValueOrDefault<long>("ChallengeId");
            LeaderboardKey = json.GetValueOrDefault<string>("LeaderboardKey");
            UserBuffer = (int)json.GetValueOrDefault<long>("UserBuffer");
            Ascending = json.GetValueOrDefault<bool>("Ascending");
            base.Deserialise(json);
        }
    }

    
}
