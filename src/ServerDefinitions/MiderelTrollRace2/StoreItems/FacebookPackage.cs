/*
 * Store cost package with no fields of its own: serialising only replaces the base's "$classname"
 * entry with this class's full name, and deserialising is left to the base.
 */
using System.Collections.Generic;
using EvneDor.Store.Core;

namespace EvneDor.MiderelTrollRace2.StoreItems
{
    public class FacebookPackage : EvneDor.Store.Core.StoreCostPackage
    {
        
        protected override void SerialiseMembers( Dictionary<string, object> json )
        {
            base.SerialiseMembers( json );
            
            json[ "$classname" ] = "EvneDor.MiderelTrollRace2.StoreItems.FacebookPackage";
        }

        public override void Deserialise( Dictionary<string, object> json )
        {
            base.Deserialise( json );
        }
    }
}
