/*
 * Upgrade using only GenericUpgrade's Level; its class name replaces the base's "$classname" entry
 * because the base serialises first.
 */
using System.Collections.Generic;

namespace EvneDor.MiderelTrollRace2.StoreItems
{
    public class ScoreMultiplierUpgrade : GenericUpgrade
    {
        protected override void SerialiseMembers( Dictionary<string, object> json )
        {
            base.SerialiseMembers( json );
            
            json[ "$classname" ] = "EvneDor.MiderelTrollRace2.StoreItems.ScoreMultiplierUpgrade";
            json[ "Level" ] = Level;
        }

        public override void Deserialise( Dictionary<string, object> json )
        {
            // Set here, then read again by the base from the same key.
            Level = (int)SafeDeserialisation.GetValueOrDefault<long>( json, "Level" );
            base.Deserialise( json );
        }
    }
}
