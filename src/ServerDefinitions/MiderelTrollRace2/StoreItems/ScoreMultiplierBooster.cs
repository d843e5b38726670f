/*
 * GenericRewardPackage subclass with no new fields; after the base writes Count and its name, this
 * override swaps in its own class name and writes Count again.
 */
using System.Collections.Generic;

namespace EvneDor.MiderelTrollRace2.StoreItems
{
    public class ScoreMultiplierBooster : GenericRewardPackage
    {

        protected override void SerialiseMembers( Dictionary<string, object> json )
        {
            base.SerialiseMembers( json );
            json[ "$classname" ] = "EvneDor.MiderelTrollRace2.StoreItems.ScoreMultiplierBooster";
            json[ "Count" ] = Count;
        }

        public override void Deserialise( Dictionary<string, object> json )
        {
            Count = (int)SafeDeserialisation.GetValueOrDefault<long>( json, "Count" );
            base.Deserialise( json );
        }
    }
}
