/*
 * Defines a request that submits a ghost key together with a track identifier and a Facebook id;
 * the three strings are written under their own names after the base and read back before the base
 * is called.
 */
using EvneDor;
using System.Collections.Generic;

namespace EvneDor.MiderelTrollRace2.GhostHack
{
    /// <summary>
    /// With no declared constructor, callers set the three fields on a default instance.
    /// </summary>
    public class SubmitGhostHack : FuzzNetRequest
    {
        public string TrackIdentifier;
        public string FacebookId;
        public string GhostKey;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.MiderelTrollRace2.GhostHack.SubmitGhostHack";
            json["TrackIdentifier"] = TrackIdentifier;
            json["FacebookId"] = FacebookId;
            json["GhostKey"] = GhostKey;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            TrackIdentifier = json.GetValueOrDefault<string>("TrackIdentifier");
            FacebookId = json.GetValueOrDefault<string>("FacebookId");
            GhostKey = json.GetValueOrDefault<string>("GhostKey");
            base.Deserialise(json);
        }
    }
}
