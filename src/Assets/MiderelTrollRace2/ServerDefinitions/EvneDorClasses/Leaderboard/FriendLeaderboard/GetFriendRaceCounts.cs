/*
 * Request with no fields of its own: serialising only replaces the base's "$classname" entry with
 * this class's full name, and deserialising is left entirely to the base.
 */
using System.Collections.Generic;

namespace EvneDor.MiderelTrollRace2.LeaderboardOverride
{
    public class GetFriendRaceCounts : FuzzNetRequest
    {
        protected override void SerialiseMembers( Dictionary<string, object> json )
        {
            base.SerialiseMembers( json );
		
            json[ "$classname" ] = "EvneDor.MiderelTrollRace2.LeaderboardOverride.GetFriendRaceCounts";
        }

        public override void Deserialise( Dictionary<string, object> json )
        {
            base.Deserialise( json );
        }
    }
}
