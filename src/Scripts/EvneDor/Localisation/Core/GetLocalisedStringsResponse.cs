// EvneDor localisation (the maker's own code, missing from the first commit): strings in a language.
using System.Collections.Generic;

namespace EvneDor.Localisation.Core
{
    // Values[i] is the string named StringNames[i].
    public class GetLocalisedStringsResponse : FuzzNetResponse
    {
        public string[] StringNames;
        public string[] Values;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.Localisation.Core.GetLocalisedStringsResponse";
            json["StringNames"] = StringNames;
            json["Values"] = Values;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            StringNames = EvneDorTools.ConvertArray<string>(json.GetValueOrDefault<List<object>>("StringNames").SafelyToArray<object>());
            Values = EvneDorTools.ConvertArray<string>(json.GetValueOrDefault<List<object>>("Values").SafelyToArray<object>());
            base.Deserialise(json);
        }
    }
}
