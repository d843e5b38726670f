using System.Collections.Generic;
using EvneDor;

namespace EvneDor.Store.Cache
{
	/// <summary>
	/// Holds two store data version numbers, both sent as ints.
	/// </summary>
	public class GetStoreDataVersionResponse : FuzzNetResponse
	{
		public int RevisionNumber;
		/// <summary>
		/// This version of the Store Data is critical. Clients should not continue with a stale version in memory.
		/// </summary>
		public int CriticalVersion;
		
		protected override void SerialiseMembers(Dictionary<string, object> json)
		{
			base.SerialiseMembers(json);
			json["$classname"] = "EvneDor.Store.Cache.GetStoreDataVersionResponse";
			json["RevisionNumber"] = RevisionNumber;
			json["CriticalVersion"] = CriticalVersion;
		}

		public override void Deserialise(Dictionary<string, object> json)
		{
			// Numbers come out of the JSON map as long and are narrowed to int.
			RevisionNumber = (int)json.GetValueOrDefault<long>("RevisionNumber");
			CriticalVersion = (int)json.GetValueOrDefault<long>("CriticalVersion");
			base.Deserialise(json);
		}
	}
}
