/*
 * GenericUpgrade subclass adding no fields: it writes its own name over the base's "$classname"
 * and repeats Level.
 */
using System.Collections.Generic;

namespace EvneDor.MiderelTrollRace2.StoreItems
{
    public class MagnetUpgrade : GenericUpgrade
    {
        protected override void SerialiseMembers( Dictionary<string, object> json )
        {
            base.SerialiseMembers( json );
            
            json[ "$classname" ] = "EvneDor.MiderelTrollRace2.StoreItems.MagnetUpgrade";
            json[ "Level" ] = Level;
        }

        public override void Deserialise( Dictionary<string, object> json )
        {
            // The base reads Level again from the same key.
            Level = (int)SafeDeserialisation.GetValueOrDefault<long>( json, "Level" );
            base.Deserialise( json );
        }
    }
}
