/*
 * Store cost package holding a token amount under "Tokens", written after the base's members with
 * this class's name replacing "$classname".
 */
using System.Collections.Generic;
using EvneDor.Store.Core;

namespace EvneDor.MiderelTrollRace2.StoreItems
{
    public class TokenPackage : EvneDor.Store.Core.StoreCostPackage
    {
        public int Tokens;
    
        protected override void SerialiseMembers( Dictionary<string, object> json )
        {
            base.SerialiseMembers( json );
            
            json[ "$classname" ] = "EvneDor.MiderelTrollRace2.StoreItems.TokenPackage";
            json[ "Tokens" ] = Tokens;
        }

        public override void Deserialise( Dictionary<string, object> json )
        {
            // Fetched as long and narrowed to int before the base deserialises.
            Tokens = (int)SafeDeserialisation.GetValueOrDefault<long>( json, "Tokens" );
            base.Deserialise( json );
        }
    }
}
