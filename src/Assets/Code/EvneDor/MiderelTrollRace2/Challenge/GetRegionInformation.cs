/*
 * Defines the region lookup messages: a request carrying a language code, and a response with ISO
 * codes and localised names for a country and a continent. Both write their fields after the base
 * and read them before it, storing the class name under "$classname". Those literals repeat the
 * declared namespace rather than the folder path, so they must be edited if the namespace changes.
 */
using System.Web;
using System.Collections.Generic;
using UnityEngine;

namespace EvneDor.GeoIP.GeoLocation
{
	/*
		Use this class to get some info about the current region
	*/
	
	
    public class GetRegionInformation : EvneDor.FuzzNetRequest
    {
        public string LanguageCode;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.GeoIP.GeoLocation.GetRegionInformation";

            // Sent as given; a null LanguageCode is written as a null entry.
            json["LanguageCode"] = LanguageCode;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            LanguageCode = SafeDeserialisation.GetValueOrDefault<string>(json, "LanguageCode");
            base.Deserialise(json);
        }
    }
	public class GetRegionInformationResponse : EvneDor.FuzzNetResponse
    {
        /// <summary>
        /// All four values are plain strings copied to and from the dictionary. No parsing or
        /// checking of the codes happens here.
        /// </summary>
        public string CountryIsoCode;
        public string CountryLocalisedName;
        public string ContinentIsoCode;
        public string ContinentLocalisedName;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.GeoIP.GeoLocation.GetRegionInformationResponse";

            
			//The region
            json["CountryIsoCode"] = CountryIsoCode;
            json["CountryLocalisedName"] = CountryLocalisedName;
            json["ContinentIsoCode"] = ContinentIsoCode;
            json["ContinentLocalisedName"] = ContinentLocalisedName;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            
			//The region information from GeoIP
			CountryIsoCode = SafeDeserialisation.GetValueOrDefault<string>(json, "CountryIsoCode");
            CountryLocalisedName = SafeDeserialisation.GetValueOrDefault<string>(json, "CountryLocalisedName");
            ContinentIsoCode = SafeDeserialisation.GetValueOrDefault<string>(json, "ContinentIsoCode");
            ContinentLocalisedName = SafeDeserialisation.GetValueOrDefault<string>(json, "ContinentLocalisedName");

            base.Deserialise(json);
        }
    }
}
