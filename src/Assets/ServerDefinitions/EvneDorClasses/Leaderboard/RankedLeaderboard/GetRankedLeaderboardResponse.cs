/*
 * Response holding an array of LeaderboardRank groups under "Ranks", each rebuilt as a
 * LeaderboardRank object through EvneDorTools.ConvertArray.
 */
using System.Collections.Generic;
using EvneDor.Leaderboards.Standard;

namespace EvneDor.Leaderboards.Ranked
{
    public class GetRankedLeaderboardResponse : FuzzNetResponse
    {
        public LeaderboardRank[] Ranks;

        protected override void SerialiseMembers( Dictionary<string, object> json )
        {
            base.SerialiseMembers( json );
            
            json[ "$classname" ] = "EvneDor.Leaderboards.Ranked.GetRankedLeaderboardResponse";
            json["Ranks"] = Ranks;
        }

        public override void Deserialise( Dictionary<string, object> json )
        {
            // Read as a List<object>, copied to an object[] and converted to LeaderboardRank
            // elements before the base reads its members.
            Ranks = EvneDorTools.ConvertArray<LeaderboardRank>( SafeDeserialisation.SafelyToArray<object>( SafeDeserialisation.GetValueOrDefault<List<object>>( json, "Ranks" ) ) );
            base.Deserialise( json );
        }
    }
}
