/*
 * Reward package with an int Count under "Count"; BoostStartRewardPackage, ScoreMultiplierBooster
 * and SkateboardRewardPackage derive from it, each calling SerialiseMembers here first and then
 * replacing "$classname" with its own name.
 */
using System.Collections.Generic;
using EvneDor.Store.Core;

namespace EvneDor.MiderelTrollRace2.StoreItems
{
    public class GenericRewardPackage : EvneDor.Store.Core.StoreRewardPackage
    {
        public int Count;
    
        protected override void SerialiseMembers( Dictionary<string, object> json )
        {
            base.SerialiseMembers( json );
            
            json[ "$classname" ] = "EvneDor.MiderelTrollRace2.StoreItems.GenericRewardPackage";
            json[ "Count" ] = Count;
        }

        public override void Deserialise( Dictionary<string, object> json )
        {
            // Fetched as long and cast to int.
            Count = (int)SafeDeserialisation.GetValueOrDefault<long>( json, "Count" );
            base.Deserialise( json );
        }
    }
}
