// EvneDor sessions (the maker's own code, missing from the first commit): the session that a sign-in gives.
using System.Collections.Generic;

namespace EvneDor.Session.Simple
{
    // Its SessionId and SessionHandler are what an AuthenticatedFuzzNetter sends with each request.
    public class SimpleSignInResponse : FuzzNetSession
    {
        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.Session.Simple.SimpleSignInResponse";
        }
    }
}
