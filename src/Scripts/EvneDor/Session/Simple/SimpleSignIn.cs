// EvneDor sessions (the maker's own code, missing from the first commit): signs the player in.
using System.Collections.Generic;

namespace EvneDor.Session.Simple
{
    // Signs in as AnonymousIdentifier; answered with a SimpleSignInResponse, the session that later requests carry.
    public class SimpleSignIn : FuzzNetRequest
    {
        public string AnonymousIdentifier;

        public SimpleSignIn(string anonymousIdentifier)
        {
            AnonymousIdentifier = anonymousIdentifier;
        }

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.Session.Simple.SimpleSignIn";
            json["AnonymousIdentifier"] = AnonymousIdentifier;
        }
    }
}
