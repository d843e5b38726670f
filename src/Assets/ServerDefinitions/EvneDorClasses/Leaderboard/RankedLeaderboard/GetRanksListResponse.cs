/*
 * Response pairing an int array "Ranks" with an int "OwnScore", both written after the base's
 * members and read back before the base deserialises.
 */
using System.Collections.Generic;
using EvneDor.Leaderboards.Standard;

namespace EvneDor.Leaderboards.Ranked
{
    public class GetRanksListResponse : FuzzNetResponse
    {
        public int[] Ranks;
        public int OwnScore;

        protected override void SerialiseMembers( Dictionary<string, object> json )
        {
            base.SerialiseMembers( json );
            
            json[ "$classname" ] = "EvneDor.Leaderboards.Ranked.GetRanksListResponse";
            json["Ranks"] = Ranks;
            json["OwnScore"] = OwnScore;
        }

        public override void Deserialise( Dictionary<string, object> json )
        {
            // Unlike OwnScore, which is fetched as long and cast, the array goes from List<object>
            // to object[] and then through ConvertArray<int> per element.
            Ranks = EvneDorTools.ConvertArray<int>( SafeDeserialisation.SafelyToArray<object>( SafeDeserialisation.GetValueOrDefault<List<object>>( json, "Ranks" ) ) );
            OwnScore = (int)SafeDeserialisation.GetValueOrDefault<long>( json, "OwnScore" );
            base.Deserialise( json );
        }
    }
}
