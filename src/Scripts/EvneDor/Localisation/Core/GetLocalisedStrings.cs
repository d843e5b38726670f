// EvneDor localisation (the maker's own code, missing from the first commit): asks for strings in a language.
using System.Collections.Generic;

namespace EvneDor.Localisation.Core
{
    // Answered with a GetLocalisedStringsResponse holding the strings of StringNames in LanguageCode.
    public class GetLocalisedStrings : FuzzNetRequest
    {
        public string[] StringNames;
        public string LanguageCode;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.Localisation.Core.GetLocalisedStrings";
            json["StringNames"] = StringNames;
            json["LanguageCode"] = LanguageCode;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            StringNames = EvneDorTools.ConvertArray<string>(json.GetValueOrDefault<List<object>>("StringNames").SafelyToArray<object>());
            LanguageCode = json.GetValueOrDefault<string>("LanguageCode");
            base.Deserialise(json);
        }
    }
}
