// EvneDor localisation (the maker's own code, missing from the first commit): tells the server the user's language and time zone.
using System.Collections.Generic;

namespace EvneDor.Localisation.Core
{
    // TimeZoneOffset is local time less UTC, in milliseconds.
    public class RegisterUserLocale : FuzzNetRequest
    {
        public string LanguageCode;
        public long TimeZoneOffset;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.Localisation.Core.RegisterUserLocale";
            json["LanguageCode"] = LanguageCode;
            json["TimeZoneOffset"] = TimeZoneOffset;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            LanguageCode = json.GetValueOrDefault<string>("LanguageCode");
            TimeZoneOffset = json.GetValueOrDefault<long>("TimeZoneOffset");
            base.Deserialise(json);
        }
    }
}
