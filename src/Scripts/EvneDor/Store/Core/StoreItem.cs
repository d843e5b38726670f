using System.Collections.Generic;
using UnityEngine;
using EvneDor.MiderelTrollRace2.StoreItems;

namespace EvneDor.Store.Core
{
	public class StoreItem : FuzzNetObject
	{
		public int ItemId;
		public string Name;
		
		/// <summary>
		///     When true the item is on sale.
		/// </summary>
		public bool ItemEnabled;

		/// <summary>
		///     When true the item can be given multiple times, and the client should never remember
		///     that it has been provided.
		/// </summary>
		public bool Consumable;

		public StoreCostPackage[] Costs;
		public StoreRewardPackage[] Rewards;

		/// <summary>
		///		This is a holding tag that represents metadata for the store item.
		///		We use this to map to internal identifiers like the package name for coin packages.
		///		Without this you would have to rename items in the database when testing versions.
		/// </summary>
		public string MetaTag;
		
		public float coinDiscount { get; private set; }
		public float gemDiscount { get; private set; }
		public bool IsDiscounted { get; private set; }
		/// <summary>
		/// Holds the original Costs while IsDiscounted is true, and is read only in that state.
		/// </summary>
		StoreCostPackage[] CostsAlt;


		/// <summary>
		/// Apply the a discount to this item. Discounting is a lossy process and cannot be undone or changed.
		/// </summary>
		public void SetDiscountedCosts( float pCoinDiscount, float pGemDiscount )
		{
			// Always starts from the original costs, so a second discount replaces the first
			// instead of compounding. For example, 100 coins at 0.2 gives 80, and a later 0.5
			// gives 50, not 40.
			var lCosts = GetUndiscountedCosts();

			var lDiscounted = new List<StoreCostPackage>( lCosts.Length );
			bool lUsesCoins = false;
			bool lUsesGems = false;
			for( int i = 0; i < lCosts.Length; i++ )
			{
				StoreCostPackage lDiscountedCost;

				var lCoinCost = lCosts[i] as CoinPackage;
				var lGemCost = lCosts[i] as GemPackage;
				if( lCoinCost != null )
				{
					// A rate of 0.99 or more drops the coin cost entirely. Below that, 100 coins
					// at 0.2 rounds to 80.
					if( pCoinDiscount < 0.99f )
					{
						lDiscountedCost = new CoinPackage {Coins = Mathf.RoundToInt(lCoinCost.Coins * (1 - pCoinDiscount))};
					}
					else
					{
						lDiscountedCost = null;
					}
					// Set even when the cost was dropped, so coinDiscount still records the rate.
					lUsesCoins = true;
				}
				else if( lGemCost != null )
				{
					if( pGemDiscount < 0.99f )
					{
						lDiscountedCost = new GemPackage {Gems = Mathf.RoundToInt(lGemCost.Gems * (1 - pGemDiscount))};
					}
					else
					{
						lDiscountedCost = null;
					}
					lUsesGems = true;
				}
				else
				{
					// Passes through as the same object, not a copy.
					lDiscountedCost = lCosts[i]; // unknown type - don't discount.
				}

				if( lDiscountedCost != null )
					lDiscounted.Add( lDiscountedCost );
			}

			SetDiscountedCosts(lDiscounted.ToArray());

			// Rates are kept only for currencies the item charges; otherwise they reset to 0.
			if( lUsesCoins )
				coinDiscount = pCoinDiscount;
			else
				coinDiscount = 0;

			if( lUsesGems )
				gemDiscount = pGemDiscount;
			else
				gemDiscount = 0;
		}

		private void SetDiscountedCosts(StoreCostPackage[] pDiscount)
		{
			// Saves Costs only on the first discount, so repeat calls never overwrite the original
			// with an already discounted array.
			if( !IsDiscounted )
				CostsAlt = this.Costs;
			IsDiscounted = true;
			this.Costs = pDiscount;
		}

		/// <summary>
		/// Restores the original Costs and clears both rates. Logs an error and returns when no
		/// discount is active.
		/// </summary>
		public void RemoveDiscount()
		{
			if( !IsDiscounted )
			{
				Debug.LogError("Discount already removed from StoreItem: " + Name);
				return;
			}
			this.Costs = CostsAlt;
			gemDiscount = 0;
			coinDiscount = 0;
			IsDiscounted = false;
		}

		public StoreCostPackage[] GetUndiscountedCosts()
		{
			if( IsDiscounted )
				return CostsAlt;
			return Costs;
		}
		
		/// <summary>
		/// While a discount is active, Costs here is the discounted set; CostsAlt and the rates are
		/// not written.
		/// </summary>
		protected override void SerialiseMembers(Dictionary<string, object> json)
		{
			base.SerialiseMembers(json);
			json["$classname"] = "EvneDor.Store.Core.StoreItem";
			json["ItemId"] = ItemId;
			json["Name"] = Name;
			json["ItemEnabled"] = ItemEnabled;
			json["Consumable"] = Consumable;
			json["Costs"] = Costs;
			json["Rewards"] = Rewards;
			json["MetaTag"] = MetaTag;
		}

		public override void Deserialise(Dictionary<string, object> json)
		{
			ItemId = (int)json.GetValueOrDefault<long>("ItemId");
			Name = json.GetValueOrDefault<string>("Name");
			ItemEnabled = json.GetValueOrDefault<bool>("ItemEnabled");
			Consumable = json.GetValueOrDefault<bool>("Consumable");
			Costs = EvneDorTools.ConvertArray<StoreCostPackage>(json.GetValueOrDefault<List<object>>("Costs").SafelyToArray<object>());
			Rewards = EvneDorTools.ConvertArray<StoreRewardPackage>(json.GetValueOrDefault<List<object>>("Rewards").SafelyToArray<object>());
			MetaTag = json.GetValueOrDefault<string>("MetaTag");
			base.Deserialise(json);
		}
	}
}
