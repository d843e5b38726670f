/*
 * Request with no fields of its own; it only adds its "$classname" to what the base class writes
 * and reads.
 */
using EvneDor;
using System.Collections.Generic;

namespace EvneDor.Store.Cache
{
	public class GetStoreDataVersion : FuzzNetRequest
	{
		protected override void SerialiseMembers(Dictionary<string, object> json)
		{
			base.SerialiseMembers(json);
			json["$classname"] = "EvneDor.Store.Cache.GetStoreDataVersion";
		}

		public override void Deserialise(Dictionary<string, object> json)
		{
			base.Deserialise(json);
		}
	}
}
