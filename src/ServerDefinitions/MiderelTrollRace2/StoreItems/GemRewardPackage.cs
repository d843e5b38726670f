/*
 * Store reward package granting a gem amount under "Gems", with this class's name stamped over the
 * base's "$classname" after the base serialises.
 */
using System.Collections.Generic;
using EvneDor.Store.Core;

namespace EvneDor.MiderelTrollRace2.StoreItems
{
    public class GemRewardPackage : EvneDor.Store.Core.StoreRewardPackage
    {
        public int Gems;
    
        protected override void SerialiseMembers( Dictionary<string, object> json )
        {
            base.SerialiseMembers( json );
            
            json[ "$classname" ] = "EvneDor.MiderelTrollRace2.StoreItems.GemRewardPackage";
            json[ "Gems" ] = Gems;
        }

        public override void Deserialise( Dictionary<string, object> json )
        {
            // Read as long, cast to int, and set before the base deserialises.
            Gems = (int)SafeDeserialisation.GetValueOrDefault<long>( json, "Gems" );
            base.Deserialise( json );
        }
    }
}
