/*
 * Pairs a provider name with an integer tier and round-trips both through the shared dictionary
 * serialisation. The tier is read as a long and narrowed to int with an unchecked cast.
 */
using System.Web;
using System.Collections.Generic;

namespace EvneDor.AdPriority.AdPriority
{
    public class ProviderTier : FuzzNetObject
    {
        public string provider;
        public int tier;
        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.AdPriority.AdPriority.ProviderTier";

            json["provider"] = provider;
            json["tier"] = tier;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            provider = SafeDeserialisation.GetValueOrDefault<string>(json, "provider");
            tier = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "tier");
            base.Deserialise(json);
        }
    }
}
