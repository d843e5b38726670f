// EvneDor load balancing (the maker's own code, missing from the first commit): the servers to use and the server's time.
using System.Collections.Generic;

namespace EvneDor.Ribbit.LoadBalancing
{
    // serverList holds endpoint URLs; dateTime is the server's time in milliseconds since 1970 (UTC).
    public class GetServerListResponse : FuzzNetResponse
    {
        public string[] serverList;
        public long dateTime;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.Ribbit.LoadBalancing.GetServerListResponse";
            json["serverList"] = serverList;
            json["dateTime"] = dateTime;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            serverList = EvneDorTools.ConvertArray<string>(json.GetValueOrDefault<List<object>>("serverList").SafelyToArray<object>());
            dateTime = json.GetValueOrDefault<long>("dateTime");
            base.Deserialise(json);
        }
    }
}
