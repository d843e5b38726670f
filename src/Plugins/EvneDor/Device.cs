// EvneDor network client (the maker's own code, missing from the first commit): the header that tells the server which
// device a request comes from.
using System.Collections.Generic;
using UnityEngine;

namespace EvneDor
{
    public static class Device
    {
        public static KeyValuePair<string, string> DeviceHeader
        {
            get { return new KeyValuePair<string, string>("device", SystemInfo.operatingSystem); }
        }
    }
}
