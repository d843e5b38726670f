/*
 * Player record built on UserBase settings. On first load it grants 5 gems once, or only marks the
 * grant as done when the first run was already completed, so those players receive none. Purchases
 * are item ids read lazily from the OwnedItems setting, a JSON object whose Items array holds the
 * ids. The whole list is written back on each new purchase. Commits are skipped while the game is
 * in the Endless state.
 */
using EvneDor.Store.Core;
using MiniJSON;
using System.Collections.Generic;

public class User : UserBase<User>
{
	private List<int> m_PurchaseList;

	/// <summary>
	/// Reads through the User singleton rather than this instance.
	/// </summary>
	public int BestScore
	{
		get
		{
			int setting = -1;
			SingletonMonoBehaviour<User>.Instance.GetSetting("BestScore", out setting);
			return setting;
		}
	}

	public List<int> PurchaseList => this.m_PurchaseList;

	// The header that tells the server whose request it is: the player's anonymous identifier.
	public KeyValuePair<string, string> UserHeader => new KeyValuePair<string, string>("anonymousidentifier", AnonymousIdentifierManager.AnonymousIdentifier);

	public override void Awake()
	{
		base.Awake();
		bool firstRunComplete = false;
		bool givenInitialCurrency = false;
		base.GetSetting("FirstRunComplete", out firstRunComplete);
		base.GetSetting("GivenInitialCurrency", out givenInitialCurrency);
		if (firstRunComplete)
		{
			this.SetSetting("GivenInitialCurrency", lValue: true);
			return;
		}
		if (!givenInitialCurrency)
		{
			base.IncrementSetting("Currency_Gems", 5);
			this.SetSetting("GivenInitialCurrency", lValue: true);
		}
	}

	public bool CheckPurchase(int lId)
	{
		this.GetPurchases();
		if (this.m_PurchaseList.Count > 0 && this.m_PurchaseList.Find((int item) => item == lId) != 0)
		{
			return true;
		}
		return false;
	}

	public bool CheckPurchase(string lName)
	{
		this.GetPurchases();
		StoreItem storeItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName(lName);
		if (storeItem != null && this.m_PurchaseList.Count > 0 && this.m_PurchaseList.Find((int item) => item == storeItem.ItemId) != 0)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Adds the id only if it is not already owned, then serializes and stores the whole list
	/// again.
	/// </summary>
	public bool Purchase(int lId)
	{
		this.GetPurchases();
		if (!this.CheckPurchase(lId))
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			this.m_PurchaseList.Add(lId);
			dictionary.Add("Items", this.m_PurchaseList);
			this.SetSetting("OwnedItems", Json.Serialize(dictionary));
		}
		return false;
	}

	/// <summary>
	/// Loads only once and later calls reuse the cached list; a missing setting gives an empty
	/// list. Stored entries go through ToString and int.Parse because the deserializer returns each
	/// number as an object.
	/// </summary>
	private void GetPurchases()
	{
		if (this.m_PurchaseList == null)
		{
			string setting = "";
			if (!base.GetSetting("OwnedItems", out setting))
			{
				this.m_PurchaseList = new List<int>();
				return;
			}
			List<object> list = (List<object>)((Dictionary<string, object>)Json.Deserialize(setting))["Items"];
			this.m_PurchaseList = new List<int>();
			for (int i = 0; i < list.Count; i++)
			{
				this.m_PurchaseList.Add(int.Parse(list[i].ToString()));
			}
		}
	}

	/// <summary>
	/// Nothing is committed while the controller reports Endless; with no GameController the
	/// null-conditional yields null, which differs from Endless, so the base commit runs.
	/// </summary>
	public override void TryCommitChanges()
	{
		if (SingletonMonoBehaviour<GameController>.Instance?.state != GameController.State.Endless)
		{
			base.TryCommitChanges();
		}
	}
}
