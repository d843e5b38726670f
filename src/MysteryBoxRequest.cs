using System.Collections.Generic;
using EvneDor;
using System.Linq;
using EvneDor.Leaderboards.Standard;

namespace EvneDor.MiderelTrollRace2.MysteryBox
{
    /// <summary>
    /// Request with no payload of its own beyond the base fields and its class name.
    /// </summary>
    public class MysteryBoxRequest : FuzzNetRequest
    {

        /// <summary>
        /// Serialise to JSON.
        /// </summary>
        /// <param name="json">The dictionary to serialise into.</param>
        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            
            
            // Preload class name
            json[ "$classname" ] = "EvneDor.MiderelTrollRace2.MysteryBox.MysteryBoxRequest";
        }

        /// <summary>
        /// Deserialises this object from JSON.
        /// </summary>
        /// <param name="json"></param>
        public override void Deserialise( Dictionary<string, object> json )
        {
            // Nothing to read back besides the base fields.
            base.Deserialise( json );
        }
    }
}
