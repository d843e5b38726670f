/*
 * Response to a leaderboard request, carrying an array of LeaderboardEntry objects and an int
 * position estimate; each field is written under its own name after the base's members.
 */
using System.Collections.Generic;

namespace EvneDor.Leaderboards.Standard
{
    public class GetLeaderboardResponse : FuzzNetResponse
    {
        public LeaderboardEntry[] Entries;
        public int PersonalPositionEstimate;

        protected override void SerialiseMembers( Dictionary<string, object> json )
        {
            base.SerialiseMembers( json );
            
            json[ "$classname" ] = "EvneDor.Leaderboards.Standard.GetLeaderboardResponse";
            json[ "Entries" ] = Entries;
            json[ "PersonalPositionEstimate" ] = PersonalPositionEstimate;
        }

        public override void Deserialise( Dictionary<string, object> json )
        {
            // Read as a List<object>, copied to an object[] and converted to LeaderboardEntry
            // elements.
            Entries = EvneDorTools.ConvertArray<LeaderboardEntry>( SafeDeserialisation.SafelyToArray<object>( SafeDeserialisation.GetValueOrDefault<List<object>>( json, "Entries" ) ) );
            // Fetched as long, then cast to int.
            PersonalPositionEstimate = (int)SafeDeserialisation.GetValueOrDefault<long>( json, "PersonalPositionEstimate" );
            base.Deserialise( json );
        }
    }
}
