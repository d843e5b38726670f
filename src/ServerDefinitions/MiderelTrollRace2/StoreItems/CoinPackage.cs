/*
 * Store cost package holding a coin amount under "Coins", written after the base's members with
 * this class's name replacing the base's "$classname".
 */
using System.Collections.Generic;
using EvneDor.Store.Core;

namespace EvneDor.MiderelTrollRace2.StoreItems
{
    public class CoinPackage : EvneDor.Store.Core.StoreCostPackage
    {
        public int Coins;
    
        protected override void SerialiseMembers( Dictionary<string, object> json )
        {
            base.SerialiseMembers( json );
            
            json[ "$classname" ] = "EvneDor.MiderelTrollRace2.StoreItems.CoinPackage";
            json[ "Coins" ] = Coins;
        }

        public override void Deserialise( Dictionary<string, object> json )
        {
            // Fetched as long and narrowed to int before the base deserialises.
            Coins = (int)SafeDeserialisation.GetValueOrDefault<long>( json, "Coins" );
            base.Deserialise( json );
        }
    }
}
