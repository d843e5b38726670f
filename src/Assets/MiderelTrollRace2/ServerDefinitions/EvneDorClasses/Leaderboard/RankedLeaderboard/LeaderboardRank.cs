/*
 * One rank group returned inside GetRankedLeaderboardResponse.Ranks: a LeaderboardEntry array and
 * two integers, each written and read under a key matching its field name.
 */
using System.Collections.Generic;
using EvneDor.Leaderboards.Standard;

namespace EvneDor.Leaderboards.Ranked
{
    public class LeaderboardRank : FuzzNetObject
    {
        public LeaderboardEntry[] Entries;
        public int RankIndex;
        public int RankBoundary;

        protected override void SerialiseMembers( Dictionary<string, object> json )
        {
            base.SerialiseMembers( json );
            
            json[ "$classname" ] = "EvneDor.Leaderboards.Ranked.LeaderboardRank";
            json["Entries"] = Entries;
            json["RankIndex"] = RankIndex;
            json["RankBoundary"] = RankBoundary;
        }

        public override void Deserialise( Dictionary<string, object> json )
        {
            // Read as a List<object>, copied to an object[] and converted to LeaderboardEntry
            // elements.
            Entries = EvneDorTools.ConvertArray<LeaderboardEntry>( SafeDeserialisation.SafelyToArray<object>( SafeDeserialisation.GetValueOrDefault<List<object>>( json, "Entries" ) ) );
            // Fetched as long and narrowed by an int cast; outside int range the value wraps when
            // unchecked.
            RankIndex = (int)SafeDeserialisation.GetValueOrDefault<long>( json, "RankIndex" );
            RankBoundary = (int)SafeDeserialisation.GetValueOrDefault<long>( json, "RankBoundary" );
            base.Deserialise( json );
        }
    }
}
