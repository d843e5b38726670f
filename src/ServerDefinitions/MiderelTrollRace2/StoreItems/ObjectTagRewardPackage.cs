/*
 * Store reward package carrying one tag string under "Tag", written after the base's members with
 * this class's name replacing "$classname".
 */
using System.Collections.Generic;
using EvneDor.Store.Core;

namespace EvneDor.MiderelTrollRace2.StoreItems
{
    public class ObjectTagRewardPackage : EvneDor.Store.Core.StoreRewardPackage
    {
        public string Tag;
    
        protected override void SerialiseMembers( Dictionary<string, object> json )
        {
            base.SerialiseMembers( json );
            
            json[ "$classname" ] = "EvneDor.MiderelTrollRace2.StoreItems.ObjectTagRewardPackage";
            json[ "Tag" ] = Tag;
        }

        public override void Deserialise( Dictionary<string, object> json )
        {
            // Read as a string before the base deserialises its own members.
            Tag = SafeDeserialisation.GetValueOrDefault<string>( json, "Tag" );
            base.Deserialise( json );
        }
    }
}
