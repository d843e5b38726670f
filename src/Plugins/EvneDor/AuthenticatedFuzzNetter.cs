// EvneDor network client (the maker's own code, missing from the first commit): the fuzznetter that sends a session.
using System.Collections.Generic;

namespace EvneDor
{
    // A BasicFuzzNetter whose requests carry the session that the server gave at sign-in. ConnectivityMonitor
    // clears Session when the server answers SessionAuthenticationError, and signs in again.
    public class AuthenticatedFuzzNetter : BasicFuzzNetter
    {
        public FuzzNetSession Session { get; set; }

        public AuthenticatedFuzzNetter(List<string> endPointUrls) : base(endPointUrls)
        {
        }

        public override void PopulateRequestHeaders(Dictionary<string, string> headers, Options options)
        {
            base.PopulateRequestHeaders(headers, options);

            if (Session != null)
            {
                headers["sessionid"] = Session.SessionId;
                headers["sessionhandler"] = Session.SessionHandler;
            }
        }
    }
}
