// EvneDor network client (the maker's own code, missing from the first commit): the error of a request that got no answer.
namespace EvneDor
{
    // Set on each request by BasicFuzzNetter.HandleHTTPError when Options.networkErrorAsFuzzNetError asks for it;
    // message holds the WWW error. It never comes from the server.
    public class FuzznetNetworkAccessError : FuzzNetError
    {
    }
}
