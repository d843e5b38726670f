/*
 * Defines a request for the ghost data stored for a track identifier, and its response of ghost
 * keys and Facebook ids. Each type is converted to and from a string-keyed dictionary, with its
 * $classname written after the base.
 */
using EvneDor;
using System.Collections.Generic;

namespace EvneDor.MiderelTrollRace2.GhostHack
{
    /// <summary>
    /// No constructor is declared, so TrackIdentifier is set by the caller after construction.
    /// </summary>
    public class RetrieveGhostHack : FuzzNetRequest
    {
        public string TrackIdentifier;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.MiderelTrollRace2.GhostHack.RetrieveGhostHack";
            json["TrackIdentifier"] = TrackIdentifier;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            TrackIdentifier = json.GetValueOrDefault<string>("TrackIdentifier");
            base.Deserialise(json);
        }
    }


    public class RetrieveGhostHackResponse : FuzzNetResponse
    {
        public string[] GhostKeys;
        public string[] FacebookIds;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.MiderelTrollRace2.GhostHack.RetrieveGhostHackResponse";
            json["GhostKeys"] = GhostKeys;
            json["FacebookIds"] = FacebookIds;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            // Each array is built from its own list under its own key; nothing here checks that
            // GhostKeys and FacebookIds have the same length or match by position.
            GhostKeys = EvneDorTools.ConvertArray<string>(json.GetValueOrDefault<List<object>>("GhostKeys").SafelyToArray<object>());
            FacebookIds = EvneDorTools.ConvertArray<string>(json.GetValueOrDefault<List<object>>("FacebookIds").SafelyToArray<object>());
            base.Deserialise(json);
        }
    }
}
