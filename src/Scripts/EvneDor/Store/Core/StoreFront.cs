using System.Collections.Generic;
using EvneDor;

namespace EvneDor.Store.Core
{
	/// <summary>
	/// Groups StoreItems under one id and name. Items stays null until it is set or deserialised.
	/// </summary>
	public class StoreFront : FuzzNetObject
	{
		public int StoreFrontId;
		public string Name;
		public StoreItem[] Items;

		/// <summary>
		///		This is a holding tag that represents metadata for the store front.
		///		Without this you would have to rename items in the database when testing versions.
		/// </summary>
		public string MetaTag;

		protected override void SerialiseMembers(Dictionary<string, object> json)
		{
			base.SerialiseMembers(json);
			json["$classname"] = "EvneDor.Store.Core.StoreFront";
			json["StoreFrontId"] = StoreFrontId;
			json["Name"] = Name;
			json["Items"] = Items;
			json["MetaTag"] = MetaTag;
		}

		public override void Deserialise(Dictionary<string, object> json)
		{
			// Numbers are read as long and narrowed to int.
			StoreFrontId = (int)json.GetValueOrDefault<long>("StoreFrontId");
			Name = json.GetValueOrDefault<string>("Name");
			Items = EvneDorTools.ConvertArray<StoreItem>(json.GetValueOrDefault<List<object>>("Items").SafelyToArray<object>());
			MetaTag = json.GetValueOrDefault<string>("MetaTag");
			base.Deserialise(json);
		}
	}
}
