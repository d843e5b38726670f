/*
 * Base reward type with no fields. It only adds its "$classname" to the dictionary the base class
 * fills.
 */
using System.Collections.Generic;

namespace EvneDor.Store.Core
{
	public class StoreRewardPackage : FuzzNetObject
	{
		protected override void SerialiseMembers(Dictionary<string, object> json)
		{
			base.SerialiseMembers(json);
			json["$classname"] = "EvneDor.Store.Core.StoreRewardPackage";
		}

		public override void Deserialise(Dictionary<string, object> json)
		{
			base.Deserialise(json);
		}
	}
}
