// EvneDor purchase verification (the maker's own code, missing from the first commit): what the server found of a store receipt.
using System.Collections.Generic;

namespace EvneDor.SimpleIAP.SimpleVerification
{
    // IsConfirmed: the store knows the purchase; IsProperlySigned: the receipt's signature is the store's.
    public class VerifyReceiptResponse : FuzzNetResponse
    {
        public bool IsConfirmed;
        public bool IsProperlySigned;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.SimpleIAP.SimpleVerification.VerifyReceiptResponse";
            json["IsConfirmed"] = IsConfirmed;
            json["IsProperlySigned"] = IsProperlySigned;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            IsConfirmed = json.GetValueOrDefault<bool>("IsConfirmed");
            IsProperlySigned = json.GetValueOrDefault<bool>("IsProperlySigned");
            base.Deserialise(json);
        }
    }
}
