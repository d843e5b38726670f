/*
 * Requests the generic configuration and receives it as a loosely typed dictionary of elements.
 * The request adds nothing beyond its class name. The response keeps the "Elements" sub-dictionary
 * as read, so callers cast each value themselves.
 */
using System.Web;
using System.Collections.Generic;

namespace EvneDor.GenericConfiguration.Core
{
    public class GetGenericConfiguration : EvneDor.FuzzNetRequest
    {
        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.GenericConfiguration.Core.GetGenericConfiguration";
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            base.Deserialise(json);
        }
    }
	public class GetGenericConfigurationResponse : EvneDor.FuzzNetResponse
    {
        public Dictionary<string, object> Elements;
        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.GenericConfiguration.Core.GetGenericConfigurationResponse";

            json["Elements"] = Elements;
        }
        public override void Deserialise(Dictionary<string, object> json)
        {
            Elements = SafeDeserialisation.GetValueOrDefault<Dictionary<string, object>>(json, "Elements");
            base.Deserialise(json);
        }
    }
}
