/*
 * Describes one ad sector: a name, an ordered list of provider names where index 0 is the highest
 * priority, and metadata. The metadata covers impression caps, cooldowns, a grace period, and
 * device and version filters. Both classes round-trip through the shared dictionary serialisation,
 * with the metadata nested as its own object. GetProvider and GetPriority are inverse lookups over
 * the same _providers array: one maps a priority index to a name, the other maps a name back to
 * its index.
 */
using System.Web;
using System.Collections.Generic;

namespace EvneDor.AdPriority.AdPriority
{
    /// <summary>
    /// additional meta data storage for each request
    /// </summary>
    public class AdSectorMetaData : FuzzNetObject
    {
        public string sectorType;
        public int impressionsCap;          //if 0 is ignored
        public int impressionsCooldown;     //if 0 is ignored
        public int gracePeriod;
        public string deviceBlacklist;
        public string minVersion;
        public string versionBlacklist;
        public string additionalMisc;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.AdPriority.AdPriority.AdSectorMetaData";
            json["sectorType"] = sectorType;
            json["impressionsCap"] = impressionsCap;
            json["impressionsCooldown"] = impressionsCooldown;
            json["gracePeriod"] = gracePeriod;
            json["deviceBlacklist"] = deviceBlacklist;
            json["minVersion"] = minVersion;
            json["versionBlacklist"] = versionBlacklist;
            json["additionalMisc"] = additionalMisc;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            sectorType = SafeDeserialisation.GetValueOrDefault<string>(json, "sectorType");
            // Integer fields are read as long and narrowed with an unchecked cast, so a value
            // outside the int range wraps instead of failing.
            impressionsCap = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "impressionsCap");
            impressionsCooldown = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "impressionsCooldown");
            gracePeriod = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "gracePeriod");

            deviceBlacklist = SafeDeserialisation.GetValueOrDefault<string>(json, "deviceBlacklist");
            minVersion = SafeDeserialisation.GetValueOrDefault<string>(json, "minVersion");
            versionBlacklist = SafeDeserialisation.GetValueOrDefault<string>(json, "versionBlacklist");
            additionalMisc = SafeDeserialisation.GetValueOrDefault<string>(json, "additionalMisc");
            base.Deserialise(json);
        }
    }

    public class AdSector : FuzzNetObject
    {
        /// <summary>
        /// Name of the sector for usage - mustn't contain spaces
        /// </summary>
        public string Name;
        /// <summary>
        /// Providers enabled - list ordered in priority
        /// </summary>
        public string[] _providers;
        /// <summary>
        /// Meta data about this request
        /// </summary>
        public AdSectorMetaData metaData;

        protected override void SerialiseMembers(Dictionary<string, object> json)
        {
            base.SerialiseMembers(json);
            json["$classname"] = "EvneDor.AdPriority.AdPriority.AdSector";
            json["Name"] = Name;
            json["_providers"] = _providers;
            json["metaData"] = metaData;
        }

        public override void Deserialise(Dictionary<string, object> json)
        {
            Name = SafeDeserialisation.GetValueOrDefault<string>(json, "Name");
            _providers = EvneDorTools.ConvertArray<string>(SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<List<object>>(json, "_providers")));
            // ConvertObject turns the nested dictionary into an object, which is then cast. The
            // cast throws InvalidCastException if the result is a non-null object of another type.
            metaData = (EvneDor.AdPriority.AdPriority.AdSectorMetaData)EvneDorTools.ConvertObject(SafeDeserialisation.GetValueOrDefault<Dictionary<string, object>>(json, "metaData"));
            base.Deserialise(json);
        }

        /// <summary>
        /// Returns the name of the provider at the given priority index, or null if out of range
        /// </summary>
        public string GetProvider(int priorityIndex)
        {
            // Checks both ends. With providers {"a", "b"}, index 1 gives "b", while -1 and 2 give
            // null. _providers must be non-null here.
            if (priorityIndex < 0 || priorityIndex >= _providers.Length)
            {
                return null;
            }
            return _providers[priorityIndex];
        }

        /// <summary>
        /// Returns the index of the given provider
        /// </summary>
        public int GetPriority(string providerName)
        {
            for (int i = 0; i < _providers.Length; i++)
            {
                // Both sides are lowered with ToLowerInvariant, and the first hit is returned.
                // With {"Alpha", "beta"}, "BETA" returns 1, and "gamma" falls through to -1.
                // providerName and every element must be non-null.
                if (_providers[i].ToLowerInvariant() == providerName.ToLowerInvariant())
                {
                    return i;
                }
            }
            return -1;
        }
    }

}
