// EvneDor network client (the maker's own code, missing from the first commit): the header that marks a request as sent
// from a client of the maker's Connect+ services.
using System.Collections.Generic;

namespace EvneDor
{
    public static class ConnectWithPlus
    {
        public static readonly KeyValuePair<string, string> CONNECT_WITH_PLUS_HEADER = new KeyValuePair<string, string>("connectwithplus", "1");
    }
}
