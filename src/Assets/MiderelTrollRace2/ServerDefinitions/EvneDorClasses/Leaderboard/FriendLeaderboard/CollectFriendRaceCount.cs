/*
 * Request that sends an array of string identifiers under "Identifiers", with its own full class
 * name written over the base's "$classname" entry.
 */
using System.Collections.Generic;

namespace EvneDor.MiderelTrollRace2.LeaderboardOverride
{
    public class CollectFriendRaceCount : FuzzNetRequest
    {
        public string[] Identifiers;

        protected override void SerialiseMembers( Dictionary<string, object> json )
        {
            base.SerialiseMembers( json );
		
            json[ "$classname" ] = "EvneDor.MiderelTrollRace2.LeaderboardOverride.CollectFriendRaceCount";
            json[ "Identifiers" ] = Identifiers;
        }

        public override void Deserialise( Dictionary<string, object> json )
        {
            // Read as a List<object>, passed through an object[] and converted to string elements,
            // all before the base reads its own fields.
            Identifiers = EvneDorTools.ConvertArray<string>( SafeDeserialisation.SafelyToArray<object>( SafeDeserialisation.GetValueOrDefault<List<object>>( json, "Identifiers" ) ) );
            base.Deserialise( json );
        }
    }
}
