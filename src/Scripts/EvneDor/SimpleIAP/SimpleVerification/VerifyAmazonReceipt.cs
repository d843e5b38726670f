// EvneDor purchase verification (the maker's own code, missing from the first commit): asks the server to check an Amazon receipt.
using System.Collections.Generic;

namespace EvneDor.SimpleIAP.SimpleVerification
{
    // Receipt is the store's receipt in base 64; answered with a VerifyReceiptResponse.
    public class VerifyAmazonReceipt : FuzzNetRequest
    {
        public string Receipt;

        // True once the server has answered that the purchase is confirmed and the receipt properly signed.
        public bool IsConfirmedAndProperlySigned
        {
            get
            {
                VerifyReceiptResponse lResponse = fuzznetResponse as VerifyReceiptResponse;
                return lResponse != null && lResponse.IsConfirmed && lResponse.IsProperlySigned;
            }
        }

        public VerifyAmazonReceipt(string receipt)
        {
            Receipt = receipt;
        }

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.SimpleIAP.SimpleVerification.VerifyAmazonReceipt";
            json["Receipt"] = Receipt;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            Receipt = json.GetValueOrDefault<string>("Receipt");
            base.Deserialise(json);
        }
    }
}
