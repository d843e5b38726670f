using System.Collections.Generic;

namespace EvneDor.Store.Core
{
	/// <summary>
	/// StoreItem discounting scales only CoinPackage and GemPackage costs, so costs of this type
	/// pass through unchanged.
	/// </summary>
	public class InAppPurchaseCost : StoreCostPackage
	{
		/// <summary>
		/// Per-store product identifiers, one field for each store, sent as given.
		/// </summary>
		public string iOS;
		public string GooglePlay;
		public string Amazon;
		
		/// <summary>
		/// Some in app purchases restore (such as SeasonPackage) and some do not. The Consumable flag denotes that the item
		/// will be included in whatever the player already has. When the item is non-consumable the item will not be accessable
		/// to the player after it is purchased. 
		/// </summary>
		public bool IsNonConsumable;

		/// <summary>
		/// Calls base first, so the class name written here replaces the one StoreCostPackage
		/// writes.
		/// </summary>
		protected override void SerialiseMembers(Dictionary<string, object> json)
		{
			base.SerialiseMembers(json);
			json["$classname"] = "EvneDor.Store.Core.InAppPurchaseCost";
			json["iOS"] = iOS;
			json["GooglePlay"] = GooglePlay;
			json["Amazon"] = Amazon;
			json["IsNonConsumable"] = IsNonConsumable;
		}

		public override void Deserialise(Dictionary<string, object> json)
		{
			iOS = json.GetValueOrDefault<string>("iOS");
			GooglePlay = json.GetValueOrDefault<string>("GooglePlay");
			Amazon = json.GetValueOrDefault<string>("Amazon");
			IsNonConsumable = json.GetValueOrDefault<bool>("IsNonConsumable");
			base.Deserialise(json);
		}
	}
}
