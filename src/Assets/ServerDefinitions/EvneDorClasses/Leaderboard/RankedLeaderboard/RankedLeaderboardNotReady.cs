/*
 * Error type that carries the inherited message field under the lowercase key "message", with its
 * own full class name stamped over the base's "$classname" entry.
 */
namespace EvneDor.Leaderboards.Ranked
{
    public class RankedLeaderboardNotReady : FuzzNetError
    {
        protected override void SerialiseMembers( System.Collections.Generic.Dictionary<string, object> json )
        {
            base.SerialiseMembers( json );
            
            json[ "$classname" ] = "EvneDor.Leaderboards.Ranked.RankedLeaderboardNotReady";
            json[ "message" ] = message;
        }

        public override void Deserialise( System.Collections.Generic.Dictionary<string, object> json )
        {
            // Read before the base deserialises.
            message = SafeDeserialisation.GetValueOrDefault<string>( json, "message" );
            base.Deserialise( json );
        }
    }
}
