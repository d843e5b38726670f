/*
 * Reward-code redemption: the request carries the code string, the response returns the items
 * granted as StoreItem objects, and NoSuchRewardCode is one of the error types. Each class writes
 * its keys after the base fields and reads them before the base reads its own.
 */
using EvneDor;
using System.Collections.Generic;
using EvneDor.Store.Core;

namespace EvneDor.Store.RewardCode
{
	/// <summary>
	/// Attempt to redeem a reward code for random or finite items.
	///
	/// Throws: NoSuchRewardCode, ItemIsNotAvailable, UserDoesNotSatisfyRestrictionsException, NothingProvided, NotEnoughGems, NotEnoughCoins, NotEnoughPremiumItemGems
	/// </summary>
	public class RedeemRewardCode : FuzzNetRequest
	{
		/// <summary>
		/// The code string as entered, sent under "RewardCode".
		/// </summary>
		public string RewardCode;

		protected override void SerialiseMembers(Dictionary<string, object> json)
		{
			base.SerialiseMembers(json);
			json["$classname"] = "EvneDor.Store.RewardCode.RedeemRewardCode";
			json["RewardCode"] = RewardCode;
		}

		public override void Deserialise(Dictionary<string, object> json)
		{
			RewardCode = json.GetValueOrDefault<string>("RewardCode");
			base.Deserialise(json);
		}
	}
	
	public class RedeemRewardCodeResponse : FuzzNetResponse
	{
		public StoreItem[] RewardItems;

		protected override void SerialiseMembers(Dictionary<string, object> json)
		{
			base.SerialiseMembers(json);
			json["$classname"] = "EvneDor.Store.RewardCode.RedeemRewardCodeResponse";
			json["RewardItems"] = RewardItems;
		}

		public override void Deserialise(Dictionary<string, object> json)
		{
			// The granted items come back as a list under "RewardItems" and are converted into
			// StoreItem instances.
			RewardItems = EvneDorTools.ConvertArray<StoreItem>(json.GetValueOrDefault<List<object>>("RewardItems").SafelyToArray<object>());
			base.Deserialise(json);
		}
	}
	
	/// <summary>
	/// Error carrying only the inherited message, serialised under "message".
	/// </summary>
	public class NoSuchRewardCode : FuzzNetError
	{
		protected override void SerialiseMembers(Dictionary<string, object> json)
		{
			base.SerialiseMembers(json);
			json["$classname"] = "EvneDor.Store.RewardCode.NoSuchRewardCode";
			json["message"] = message;
		}

		public override void Deserialise(Dictionary<string, object> json)
		{
			message = json.GetValueOrDefault<string>("message");
			base.Deserialise(json);
		}
	}
}
