/*
 * Request carrying just a leaderboard key, written after the base's members; the game-namespace
 * GetRanksList subclasses it and replaces the class name.
 */
using System.Collections.Generic;

namespace EvneDor.Leaderboards.Ranked
{
    public class GetRanksList : FuzzNetRequest
    {
        /// <summary>
        /// Sent and read under the "LeaderboardKey" key; the subclass writes it a second time.
        /// </summary>
        public string LeaderboardKey;
        
        protected override void SerialiseMembers( Dictionary<string, object> json )
        {
            base.SerialiseMembers( json );
            json[ "$classname" ] = "EvneDor.Leaderboards.Ranked.GetRanksList";
            json[ "LeaderboardKey" ] = LeaderboardKey;
        }

        public override void Deserialise( Dictionary<string, object> json )
        {
            LeaderboardKey = SafeDeserialisation.GetValueOrDefault<string>( json, "LeaderboardKey" );
            base.Deserialise( json );
        }
    }
}
