/*
 * Purchase request that names its target by store front and item, both as strings. Only these two
 * keys and "$classname" are added to the base fields.
 */
using System.Collections.Generic;
using EvneDor.Store.Core;

namespace EvneDor.Store.Core
{
	public class PurchaseStoreItem : FuzzNetRequest
	{
		/// <summary>
		/// The server identifies the purchase only by these two names; the numeric ids are not
		/// sent.
		/// </summary>
		public string StoreFrontName;
		public string ItemName;

		protected override void SerialiseMembers(Dictionary<string, object> json)
		{
			base.SerialiseMembers(json);
			json["$classname"] = "EvneDor.Store.Core.PurchaseStoreItem";
			json["StoreFrontName"] = StoreFrontName;
			json["ItemName"] = ItemName;
		}

		public override void Deserialise(Dictionary<string, object> json)
		{
			StoreFrontName = json.GetValueOrDefault<string>("StoreFrontName");
			ItemName = json.GetValueOrDefault<string>("ItemName");
			base.Deserialise(json);
		}
	}
}
