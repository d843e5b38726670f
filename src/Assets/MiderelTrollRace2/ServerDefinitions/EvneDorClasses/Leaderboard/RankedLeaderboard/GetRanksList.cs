/*
 * Ranks-list request under the game namespace: serialising lets the base write LeaderboardKey,
 * then overwrites "$classname" with this class's name and stores the key again unchanged.
 */
using System.Collections.Generic;

namespace EvneDor.MiderelTrollRace2.LeaderboardOverride
{
    public class GetRanksList : EvneDor.Leaderboards.Ranked.GetRanksList
    {
        protected override void SerialiseMembers( Dictionary<string, object> json )
        {
            base.SerialiseMembers( json );
            json[ "$classname" ] = "EvneDor.MiderelTrollRace2.LeaderboardOverride.GetRanksList";
            json[ "LeaderboardKey" ] = LeaderboardKey;
        }

        public override void Deserialise( Dictionary<string, object> json )
        {
            // The base reads the same key again next.
            LeaderboardKey = SafeDeserialisation.GetValueOrDefault<string>( json, "LeaderboardKey" );
            base.Deserialise( json );
        }
    }
}
