/*
 * Tracks a three-week token hunt and its prizes. WeeklyHuntData holds the per-week targets and
 * rewards, and ScoopPrizeData holds the grand prize with its localised texts. Start zeroes the
 * persisted counters when the configured start date differs from the stored one, loads them,
 * derives the current week from elapsed time, and shows or detaches the HUD token counter.
 * TokenCollected raises the week and overall counts and flags a prize on first completion, and
 * CollectPrize pays it out by id. The grand-prize store item is looked up lazily and checked
 * against purchases.
 */
using System;
using EvneDor;
using EvneDor.MiderelTrollRace2.StoreItems;
using EvneDor.Store.Core;
using UnityEngine;

[Serializable]
public class WeeklyHuntData
{
	/// <summary>
	/// Serves as the plural localisation key in GetPrizeName and as the switch key in CollectPrize.
	/// </summary>
	public string m_Id = "_Platform";

	public string m_atlasSprite;

	/// <summary>
	/// Tokens needed to finish this week, as returned by GetTarget.
	/// </summary>
	public int m_tokenQuantity = 20;

	public int m_rewardQuantity = 5;

	public GameObject m_rewardModel;

	/// <summary>
	/// When non-empty, this replaces the scoop prize ItemName in the store lookup done by
	/// GetCurrentRewardProductName.
	/// </summary>
	public string m_RewardProductOverride;
}

[Serializable]
public class ScoopPrizeData
{
	public string AvailableString
	{
		get
		{
			// Gives an empty string when no LocalisationManager exists. Otherwise, each support
			// string is localised and fills the matching {0}, {1} slots of the main text.
			if (SingletonMonoBehaviour<LocalisationManager>.Instance == null)
			{
				return "";
			}
			string localisation = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(this.m_AvailableLocalization);
			if (this.m_AvailableSupportStrings != null && this.m_AvailableSupportStrings.Length > 0)
			{
				string[] array = new string[this.m_AvailableSupportStrings.Length];
				for (int i = 0; i < this.m_AvailableSupportStrings.Length; i++)
				{
					array[i] = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(this.m_AvailableSupportStrings[i]);
				}
				return string.Format(localisation, array);
			}
			return localisation;
		}
	}

	public string UnlockedString
	{
		get
		{
			if (SingletonMonoBehaviour<LocalisationManager>.Instance == null)
			{
				return "";
			}
			string localisation = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(this.m_UnlockedLocalization);
			if (this.m_UnlockedSupportStrings != null && this.m_UnlockedSupportStrings.Length > 0)
			{
				string[] array = new string[this.m_UnlockedSupportStrings.Length];
				for (int i = 0; i < this.m_UnlockedSupportStrings.Length; i++)
				{
					array[i] = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(this.m_UnlockedSupportStrings[i]);
				}
				return string.Format(localisation, array);
			}
			return localisation;
		}
	}

	public string ItemName;

	public Texture2D DisplaySprite;

	public string ProductCategory;

	public bool IsOutfit;

	[SerializeField]
	private LocalisationEnum m_AvailableLocalization;

	[SerializeField]
	private LocalisationEnum[] m_AvailableSupportStrings;

	[SerializeField]
	private LocalisationEnum m_UnlockedLocalization;

	[SerializeField]
	private LocalisationEnum[] m_UnlockedSupportStrings;
}

public class WeeklyHuntManager : SingletonMonoBehaviour<WeeklyHuntManager>
{
	public bool MenuActive
	{
		get;
		set;
	}

	public string CelebrityScoopRewardProductName
	{
		get
		{
			if (this.m_ScoopPrize != null)
			{
				return this.m_ScoopPrize.ItemName;
			}
			return null;
		}
	}

	public string CelebrityScoopRewardProductCategory
	{
		get
		{
			if (this.m_ScoopPrize != null)
			{
				return this.m_ScoopPrize.ProductCategory;
			}
			return null;
		}
	}

	public Texture2D CelebrityScoopDisplaySprite
	{
		get
		{
			if (this.m_ScoopPrize != null)
			{
				return this.m_ScoopPrize.DisplaySprite;
			}
			return null;
		}
	}

	public bool CelebrityScoopPrizeIsOutfit
	{
		get
		{
			// Returns true when no scoop prize is configured.
			return this.m_ScoopPrize == null || this.m_ScoopPrize.IsOutfit;
		}
	}

	public string PrizeAvailableString
	{
		get
		{
			if (this.m_ScoopPrize != null)
			{
				return this.m_ScoopPrize.AvailableString;
			}
			return null;
		}
	}

	public string PrizeUnlockedString
	{
		get
		{
			if (this.m_ScoopPrize != null)
			{
				return this.m_ScoopPrize.UnlockedString;
			}
			return null;
		}
	}

	public string PrizeOfferString
	{
		get
		{
			if (this.m_ScoopPrize != null)
			{
				return SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(this.m_ScoopPrize.IsOutfit ? LocalisationEnum.CelebScoop_OfferOutfit : LocalisationEnum.CelebScoop_OfferItem);
			}
			return null;
		}
	}

	public DateTimeProperty HuntStartDate
	{
		get
		{
			return this.HuntStartDateWorld;
		}
	}

	public bool WaitingToAwardPrize
	{
		get
		{
			// Set by TokenCollected or the debug hook when the week completes, and cleared by
			// CollectPrize.
			return this._huntPrizeEarned;
		}
	}

	public StoreItem RewardProduct
	{
		get
		{
			// Cached after the first non-null lookup; a null result is looked up again on the next
			// access.
			if (this._rewardProduct == null)
			{
				this._rewardProduct = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName(this.CelebrityScoopRewardProductCategory, this.GetCurrentRewardProductName());
			}
			return this._rewardProduct;
		}
	}

	public bool WaitingToAwardOverallPrize
	{
		get
		{
			bool isPurchased = false;
			// A product wrapping exactly one item reference is judged by whether the referenced
			// item is owned; any other product is judged by its own ItemId.
			if (this.RewardProduct.Rewards != null && this.RewardProduct.Rewards.Length == 1 && this.RewardProduct.Rewards[0] is ItemReferenceReward)
			{
				StoreItem storeItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemFromReference((this.RewardProduct.Rewards[0] as ItemReferenceReward));
				if (storeItem != null)
				{
					isPurchased = SingletonMonoBehaviour<User>.Instance.CheckPurchase(storeItem.ItemId);
				}
			}
			else
			{
				isPurchased = SingletonMonoBehaviour<User>.Instance.CheckPurchase(this.RewardProduct.ItemId);
			}
			// True only when overall tokens meet the grand-prize quantity and the item is not yet
			// owned.
			return this.IsOverallComplete() && !isPurchased;
		}
	}

	public void Start()
	{
		long num;
		SingletonMonoBehaviour<User>.Instance.GetSetting("HuntStart", out num);
		// A stored start date that differs from the configured one marks a new hunt, so every week
		// counter and the overall count are reset first.
		if (num != this.HuntStartDate.GetEpoch())
		{
			SingletonMonoBehaviour<User>.Instance.SetSetting("HuntStart", this.HuntStartDate.GetEpoch());
			SingletonMonoBehaviour<User>.Instance.SetSetting("HuntCount1", 0);
			SingletonMonoBehaviour<User>.Instance.SetSetting("HuntCount2", 0);
			SingletonMonoBehaviour<User>.Instance.SetSetting("HuntCount3", 0);
			SingletonMonoBehaviour<User>.Instance.SetSetting("HuntOverall", 0);
		}
		SingletonMonoBehaviour<User>.Instance.GetSetting("HuntCount1", out this._counter[0]);
		SingletonMonoBehaviour<User>.Instance.GetSetting("HuntCount2", out this._counter[1]);
		SingletonMonoBehaviour<User>.Instance.GetSetting("HuntCount3", out this._counter[2]);
		SingletonMonoBehaviour<User>.Instance.GetSetting("HuntOverall", out this.overallCount);
		this._week = this.GetCurrentWeek();
		HUDEndlessPage getHUDEndlessPage = SingletonMonoBehaviour<UI>.Instance.GetHUDEndlessPage;
		// _week is 4 once all three weeks have passed; in that case, or when the week is already
		// complete, the counter is hidden.
		if (this._week <= kMaxWeeks && !this.IsComplete())
		{
			getHUDEndlessPage.m_tokenHUDRef.SetActive(true);
			this._hudCounterLabel = SingletonMonoBehaviour<UI>.Instance.GetLabel("ManagedLabel Tokens");
			// Displays, for example, "7 / 20" for 7 of 20 tokens in the current week.
			this._hudCounterLabel.text = string.Format("{0} / {1}", this._counter[this._week - 1], this.GetTarget(this._week));
		}
		else
		{
			getHUDEndlessPage.m_tokenHUDRef.SetActive(false);
			getHUDEndlessPage.m_tokenHUDRef.transform.parent = null;
		}
		MoonBug.AddFunction(21, "Instant Complete Weekly Hunt", new MoonBug.CustomFunctionCallback(this.DebugCompleteWeeklyHunt));
	}

	private void DebugCompleteWeeklyHunt()
	{
		// Fills the current week straight to its target and saves it under "HuntCount" plus the
		// 1-based week, which matches the keys read in Start.
		this._counter[this._week - 1] = this.GetTarget(this._week);
		if (this._hudCounterLabel != null)
		{
			this._hudCounterLabel.text = string.Format("{0} / {1}", this._counter[this._week - 1], this.GetTarget(this._week));
		}
		if (this.IsComplete())
		{
			this._huntPrizeEarned = true;
		}
		SingletonMonoBehaviour<User>.Instance.SetSetting("HuntCount" + this._week, this._counter[this._week - 1]);
	}

	public int GetTarget(int week)
	{
		// week is 1-based, so week 1 reads m_huntData[0].
		return this.m_huntData[week - 1].m_tokenQuantity;
	}

	public string GetPrizeImage(int i)
	{
		return this.m_huntData[i - 1].m_atlasSprite;
	}

	public string GetPrizeName(int i)
	{
		return string.Format("{0} x {1}", this.m_huntData[i - 1].m_rewardQuantity, SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisationPlural(this.m_huntData[i - 1].m_Id, this.m_huntData[i - 1].m_rewardQuantity));
	}

	public int GetPrizeQuantity(int lWeek)
	{
		// Clamped, so lWeek 4 with three entries reads index 2, and lWeek 0 reads index 0.
		return this.m_huntData[Mathf.Clamp(lWeek - 1, 0, this.m_huntData.Length - 1)].m_rewardQuantity;
	}

	public int GetCurrentWeek()
	{
		// With 7 days, the week is 1 before day 7 (including before the start), 2 before day 14, 3
		// before day 21, and 4 afterwards, all judged against the local DateTime.Now.
		int result = 4;
		DateTime time = this.HuntStartDate.Time;
		if (DateTime.Now < time.AddDays((double)this.WeeklyHuntDurationDays))
		{
			result = 1;
		}
		else
		{
			if (DateTime.Now < time.AddDays((double)(this.WeeklyHuntDurationDays * 2)))
			{
				return 2;
			}
			if (DateTime.Now < time.AddDays((double)(this.WeeklyHuntDurationDays * 3)))
			{
				return 3;
			}
		}
		return result;
	}

	internal void TokenCollected()
	{
		if (this._week > kMaxWeeks)
		{
			Debug.LogWarning("Should not be here. We can't collect tokens at the moment");
			return;
		}
		bool flag = this.IsComplete();
		// Capped at the target, so tokens beyond it leave the week count unchanged.
		this._counter[this._week - 1] = Mathf.Min(this._counter[this._week - 1] + 1, this.GetTarget(this._week));
		if (this._hudCounterLabel != null)
		{
			this._hudCounterLabel.text = string.Format("{0} / {1}", this._counter[this._week - 1], this.GetTarget(this._week));
		}
		// The prize flag is raised only on the transition from incomplete to complete.
		if (this.IsComplete() && !flag)
		{
			this._huntPrizeEarned = true;
		}
		// A week that was already complete is not saved again, yet HuntOverall still increments
		// below for every token.
		if (!flag)
		{
			SingletonMonoBehaviour<User>.Instance.SetSetting("HuntCount" + this._week, this._counter[this._week - 1]);
		}
		SingletonMonoBehaviour<User>.Instance.IncrementSetting("HuntOverall", 1);
	}

	public void CollectPrize()
	{
		int num = this.m_huntData[this._week - 1].m_rewardQuantity;
		string id = this.m_huntData[this._week - 1].m_Id;
		// For an id not listed here nothing is granted, but the prize flag is still cleared.
		switch (id)
		{
		case "MysteryBox_Coin":
			SingletonMonoBehaviour<User>.Instance.IncrementSetting("Currency_Coins", num);
			break;
		case "MysteryBox_Board":
			SingletonMonoBehaviour<User>.Instance.IncrementSetting("Boost_Skateboard", num);
			break;
		case "MysteryBox_StartBoost":
			SingletonMonoBehaviour<User>.Instance.IncrementSetting("Boost_BoostStart", num);
			break;
		case "Gem":
			SingletonMonoBehaviour<User>.Instance.IncrementSetting("Currency_Gems", num);
			break;
		}
		this._huntPrizeEarned = false;
	}

	internal bool IsComplete()
	{
		// Short-circuiting keeps the counter from being indexed when _week is 4.
		return this.AreAllWeeksDone() || this._counter[this._week - 1] >= this.GetTarget(this._week);
	}

	public bool AreAllWeeksDone()
	{
		return this._week > kMaxWeeks;
	}

	public bool IsOverallComplete()
	{
		int overall = 0;
		SingletonMonoBehaviour<User>.Instance.GetSetting("HuntOverall", out overall);
		return overall >= this.WeeklyHuntGrandPrizeTokenQuantity;
	}

	internal WeeklyHuntData GetCurrentHuntPrize()
	{
		// Week 4 is clamped to the last entry, so a prize is always returned.
		return this.m_huntData[Mathf.Min(this._week, kMaxWeeks) - 1];
	}

	public int GetCounter(int weekIdx)
	{
		// weekIdx is 0-based, unlike GetTarget and GetPrizeName.
		return this._counter[weekIdx];
	}

	internal bool CanUpsellReward()
	{
		// Returns false if the product is missing or owned, or if any AdditionalDiscountIDs item
		// has been bought. Otherwise, it returns true as soon as one referenced item is found that
		// is not yet owned.
		if (this.RewardProduct != null && !SingletonMonoBehaviour<User>.Instance.CheckPurchase(this.RewardProduct.ItemId))
		{
			if (this.AdditionalDiscountIDs != null && this.AdditionalDiscountIDs.Length > 0)
			{
				for (int i = 0; i < this.AdditionalDiscountIDs.Length; i++)
				{
					if (SingletonMonoBehaviour<User>.Instance.CheckPurchase(this.AdditionalDiscountIDs[i]))
					{
						return false;
					}
				}
			}
			bool flag = false;
			for (int j = 0; j < this.RewardProduct.Rewards.Length; j++)
			{
				StoreItem storeItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemFromReference((this.RewardProduct.Rewards[j] as ItemReferenceReward));
				if (storeItem != null && !SingletonMonoBehaviour<User>.Instance.CheckPurchase(storeItem.ItemId))
				{
					flag = true;
					break;
				}
			}
			return flag;
		}
		return false;
	}

	public string GetTimeLeftAsString(int week)
	{
		// -1 asks for the whole hunt, which ends at the start plus the duration times the number
		// of hunt data entries. Once that end has passed, the span is clamped to zero.
		if (week == -1)
		{
			TimeSpan timeSpan = this.HuntStartDate.Time.AddDays((double)(SingletonMonoBehaviour<WeeklyHuntManager>.Instance.WeeklyHuntDurationDays * this.m_huntData.Length)) - DateTime.Now;
			if (timeSpan.TotalSeconds <= 0.0)
			{
				timeSpan = new TimeSpan(0L);
			}
			DateTime minValue = DateTime.MinValue;
			// Adding the span to DateTime.MinValue lets it format as a clock, so 5h 4m 3s shows
			// "05:04:03".
			DateTime dateTime = minValue.Add(timeSpan);
			if (timeSpan > TimeSpan.FromDays(1.0))
			{
				// Over a day, the whole days are shown plus one, so 2 days 3 hours displays as 3.
				return string.Format((timeSpan.TotalSeconds > 86400.0) ? SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("Days") : SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("Day"), timeSpan.Days + 1);
			}
			return string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("DailyChallenge_TimeVar"), dateTime.ToString("HH\\:mm\\:ss"));
		}
		else
		{
			// Week N ends N durations after the start; for example, week 2 with 7 days ends on day
			// 14.
			TimeSpan timeSpan2 = this.HuntStartDate.Time.AddDays((double)(SingletonMonoBehaviour<WeeklyHuntManager>.Instance.WeeklyHuntDurationDays * week)) - DateTime.Now;
			if (timeSpan2.TotalSeconds > 0.0)
			{
				if (timeSpan2 > TimeSpan.FromDays(1.0))
				{
					return string.Format((timeSpan2.TotalSeconds > 86400.0) ? SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("Days") : SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("Day"), timeSpan2.Days + 1);
				}
				DateTime minValue = DateTime.MinValue;
				return minValue.Add(timeSpan2).ToString("HH\\:mm\\:ss");
			}
			else
			{
				// An already-finished week shows an empty string.
				return "";
			}
		}
	}

	public void EquipReward(StoreItem item)
	{
		ItemReferenceReward itemReferenceReward = null;
		StoreFront storeFront = null;
		StoreItem storeItem = null;
		// Marks the item purchased, then, for each item-reference reward whose store front exists,
		// checks whether the current character is among the referenced item's characters. If so,
		// it stores the item name under "Outfit_{character}_{store front}" and resets the
		// character unless the CelebrityScoopEndFlow screen is active.
		SingletonMonoBehaviour<StoreManager>.Instance.MarkAsPurchased(item);
		for (int i = 0; i < item.Rewards.Length; i++)
		{
			if (item.Rewards[i] is ItemReferenceReward)
			{
				itemReferenceReward = (item.Rewards[i] as ItemReferenceReward);
				storeFront = SingletonMonoBehaviour<StoreManager>.Instance.FindStoreFront(itemReferenceReward.StoreRef);
				storeItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemFromReference((item.Rewards[i] as ItemReferenceReward));
				if (storeFront != null)
				{
					eAvatar[] characters = storeItem.GetCharacters();
					eAvatar characterIndex = (eAvatar)SingletonMonoBehaviour<CharacterManager>.Instance.CharacterIndex;
					for (int j = 0; j < characters.Length; j++)
					{
						if (characterIndex == characters[j])
						{
							SingletonMonoBehaviour<User>.Instance.SetSetting(string.Format("Outfit_{0}_{1}", characters[j].ToString(), storeFront.Name), storeItem.Name);
							if (!UISingletonScreen<CelebrityScoopEndFlow>.Instance.IsScreenActive)
							{
								SingletonMonoBehaviour<CharacterManager>.Instance.ResetCharacter();
							}
						}
					}
				}
			}
		}
	}

	public string GetCurrentRewardProductName()
	{
		WeeklyHuntData currentHuntPrize = this.GetCurrentHuntPrize();
		if (string.IsNullOrEmpty(currentHuntPrize.m_RewardProductOverride))
		{
			return this.CelebrityScoopRewardProductName;
		}
		return currentHuntPrize.m_RewardProductOverride;
	}

	/// <summary>
	/// Buying any of these ids stops CanUpsellReward from offering the reward.
	/// </summary>
	public int[] AdditionalDiscountIDs;

	[SerializeField]
	private DateTimeProperty HuntStartDateWorld = new DateTimeProperty(DateTime.Now);

	[SerializeField]
	private DateTimeProperty HuntStartDateChina = new DateTimeProperty(DateTime.Now);

	public int WeeklyHuntDurationDays = 7;

	/// <summary>
	/// Total tokens needed, compared against the persisted "HuntOverall" setting in
	/// IsOverallComplete.
	/// </summary>
	public int WeeklyHuntGrandPrizeTokenQuantity = 30;

	/// <summary>
	/// One entry per week, in order, indexed by week minus one.
	/// </summary>
	public WeeklyHuntData[] m_huntData = new WeeklyHuntData[kMaxWeeks];

	[SerializeField]
	private ScoopPrizeData m_ScoopPrize;

	[HideInInspector]
	public int _week = 1;

	[HideInInspector]
	public int overallCount;

	/// <summary>
	/// Per-week counts, 0-based, mirrored in the "HuntCount1" to "HuntCount3" settings.
	/// </summary>
	private readonly int[] _counter = new int[kMaxWeeks];

	private UILabel _hudCounterLabel;

	public const int kMaxWeeks = 3;

	private bool _huntPrizeEarned;

	private StoreItem _rewardProduct;
}
