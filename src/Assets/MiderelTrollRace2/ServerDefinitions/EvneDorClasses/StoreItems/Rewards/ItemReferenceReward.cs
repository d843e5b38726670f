/*
 * Store reward that names an item and a store by two reference strings, written under "ItemRef"
 * and "StoreRef" after the base's members, with this class's name replacing the base's
 * "$classname".
 */
using System.Collections.Generic;
using EvneDor.Store.Core;

namespace EvneDor.MiderelTrollRace2.StoreItems
{
    public class ItemReferenceReward : EvneDor.Store.Core.StoreRewardPackage
    {
        public string ItemRef;
        public string StoreRef;
        
        protected override void SerialiseMembers( Dictionary<string, object> json )
        {
            base.SerialiseMembers( json );
            
            json[ "$classname" ] = "EvneDor.MiderelTrollRace2.StoreItems.ItemReferenceReward";
            json[ "ItemRef" ] = ItemRef;
            json[ "StoreRef" ] = StoreRef;
        }

        public override void Deserialise( Dictionary<string, object> json )
        {
            // Both strings are read before the base deserialises its own members.
            ItemRef = SafeDeserialisation.GetValueOrDefault<string>( json, "ItemRef" );
            StoreRef = SafeDeserialisation.GetValueOrDefault<string>( json, "StoreRef" );
            base.Deserialise( json );
        }
    }
}
