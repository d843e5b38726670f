using System.Collections.Generic;

namespace EvneDor.MiderelTrollRace2.LeaderboardOverride
{
    /// <summary>
    /// Requests last week's leaderboard rank.
    /// </summary>
    public class GetLastWeeksLeaderboardRank : FuzzNetRequest
    {
        /// <summary>
        /// Serialises the fields of this object.
        /// </summary>
        /// <param name="json">The JSON dictionary to serialise to.</param>
        protected override void SerialiseMembers( Dictionary<string, object> json )
        {
            // Base fields go in first; the class name below then replaces any the base set.
            base.SerialiseMembers( json );
            
            // Preload class name
            json[ "$classname" ] = "EvneDor.MiderelTrollRace2.LeaderboardOverride.GetLastWeeksLeaderboardRank";
        }

        /// <summary>
        /// Deserialises this object from JSON.
        /// </summary>
        /// <param name="json"></param>
        public override void Deserialise( Dictionary<string, object> json )
        {
            // No own fields, so deserialising only defers to the base request.
            base.Deserialise( json );
        }
    }
}
