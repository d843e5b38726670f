/*
 * Reward package with an int Level under "Level"; every upgrade type here derives from it and,
 * after calling this SerialiseMembers, overwrites "$classname" and writes Level again.
 */
using System.Collections.Generic;
using EvneDor.Store.Core;

namespace EvneDor.MiderelTrollRace2.StoreItems
{
    public class GenericUpgrade : EvneDor.Store.Core.StoreRewardPackage
    {
        public int Level;
    
        protected override void SerialiseMembers( Dictionary<string, object> json )
        {
            base.SerialiseMembers( json );
            
            json[ "$classname" ] = "EvneDor.MiderelTrollRace2.StoreItems.GenericUpgrade";
            json[ "Level" ] = Level;
        }

        public override void Deserialise( Dictionary<string, object> json )
        {
            // Fetched as long and cast to int.
            Level = (int)SafeDeserialisation.GetValueOrDefault<long>( json, "Level" );
            base.Deserialise( json );
        }
    }
}
