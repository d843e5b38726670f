/*
 * Holds the server's ad-priority answer and offers two lookups over it. Deserialise fills the data
 * version, provider list, sectors, video reward, flag string and provider tiers from the
 * dictionary, then lets the base class read its part. SerialiseMembers writes the same keys back.
 * GetSector and GetProviderTier then search the loaded arrays by name, ignoring case.
 */
using System;
using System.Collections.Generic;
using EvneDor;

namespace EvneDor.AdPriority.AdPriority
{
	public class GetAdPriorityResponse : FuzzNetResponse
	{
		public int DataVersion = -1;

		public string[] AllProviders = new string[0];

		/// <summary>
		/// Starts as an empty array, so GetSector can run before any Deserialise call; it then
		/// finds nothing and returns null.
		/// </summary>
		public AdSector[] Sectors = new AdSector[0];

		public int VideoReward;

		public string AdFlags;
		public ProviderTier[] ProviderTiers;

		
		protected override void SerialiseMembers(Dictionary<string, object> json)
		{
			base.SerialiseMembers(json);
			json["$classname"] = "EvneDor.AdPriority.AdPriority.GetAdPriorityResponse";
			json["DataVersion"] = DataVersion;
			json["AllProviders"] = AllProviders;
			json["Sectors"] = Sectors;
			json["VideoReward"] = VideoReward;
			json["AdFlags"] = AdFlags;
			json["ProviderTiers"] = ProviderTiers;
		}

		public override void Deserialise(Dictionary<string, object> json)
		{
			DataVersion = (int)json.GetValueOrDefault<long>("DataVersion");
			AllProviders = EvneDorTools.ConvertArray<string>(json.GetValueOrDefault<List<object>>("AllProviders").SafelyToArray<object>());
			Sectors = EvneDorTools.ConvertArray<AdSector>(json.GetValueOrDefault<List<object>>("Sectors").SafelyToArray<object>());
			VideoReward = (int)json.GetValueOrDefault<long>("VideoReward");
			AdFlags = json.GetValueOrDefault<string>("AdFlags");
			ProviderTiers = EvneDorTools.ConvertArray<ProviderTier>(json.GetValueOrDefault<List<object>>("ProviderTiers").SafelyToArray<object>());
			base.Deserialise(json);
		}

		public AdSector GetSector(string sectorName)
		{
			// Linear search that returns the first sector whose Name matches. Neither sectorName
			// nor any sector Name may be null, because both are lower-cased before the compare.
			for (int i = 0; i < Sectors.Length; i++)
			{
				if (Sectors[i].Name.ToLowerInvariant() == sectorName.ToLowerInvariant())
				{
					return Sectors[i];
				}
			}
			return null;
		}
		
		public int GetProviderTier(string lProvider)
		{
			// ProviderTiers has no initialiser, so it is null until it is set; this check sends
			// that case straight to the default tier.
			if (ProviderTiers != null)
			{
				for (int i = 0; i < ProviderTiers.Length; ++i)
				{
					// Ordinal, case-insensitive match on the first entry that fits. With one entry
					// of provider "alpha" and tier 3, asking for "ALPHA" gives 3 and asking for
					// "beta" gives 1. A null lProvider matches nothing and yields 1.
					if (ProviderTiers[i].provider.Equals(lProvider, StringComparison.OrdinalIgnoreCase))
					{
						return ProviderTiers[i].tier;
					}
				}
			}
			
			// return default tier if no match found.
			return 1;
		}
	}
}
