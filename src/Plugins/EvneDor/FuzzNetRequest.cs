// EvneDor network client (the maker's own code, missing from the first commit): a request to the server.
using System;
using System.Collections.Generic;

namespace EvneDor
{
    // A call to the fuzznet. BasicFuzzNetter.Send serialises it, with its $classname, into the "r" array it
    // posts; HandleResponses sets its response or its error, and HandleCallbacks then calls its callback.
    public class FuzzNetRequest : FuzzNetObject
    {
        public FuzzNetResponse fuzznetResponse;
        public FuzzNetError fuzznetError;
        public Action<FuzzNetRequest> fuzznetRequestCompleteCallback;

        private Dictionary<string, string> m_Headers = new Dictionary<string, string>();

        // A header (name and value) that the request is sent with, beside the fuzznetter's own.
        public void UseHeader(KeyValuePair<string, string> header)
        {
            m_Headers[header.Key] = header.Value;
        }

        public void PopulateHeaders(Dictionary<string, string> headers)
        {
            foreach (KeyValuePair<string, string> lHeader in m_Headers)
            {
                headers[lHeader.Key] = lHeader.Value;
            }
        }

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);

            json["$classname"] = "EvneDor.FuzzNetRequest";
        }
    }
}
