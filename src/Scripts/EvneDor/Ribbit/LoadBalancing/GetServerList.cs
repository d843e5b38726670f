// EvneDor load balancing (the maker's own code, missing from the first commit): asks for the servers to use.
using System.Collections.Generic;

namespace EvneDor.Ribbit.LoadBalancing
{
    // ConnectivityMonitor sends it to learn whether the server is reachable; answered with a GetServerListResponse.
    public class GetServerList : FuzzNetRequest
    {
        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.Ribbit.LoadBalancing.GetServerList";
        }
    }
}
