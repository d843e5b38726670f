/*
 * Holds one prize table per box type and draws prizes in two weighted steps: first a rarity
 * category, then a prize within it. Start normalises every table so weights at both levels sum to
 * 1. UpdateRewardBox later rebuilds the Mini table from saved or packaged JSON config and keeps
 * that config's probabilities as given. GenerateRandomPrize writes the rolled quantity into the
 * prize entry it returns, and RewardPlayerForPrize reads that quantity to credit currency, boosts
 * or character tokens. RewardDailyVideoAd chooses between opening a Mini box and a gem payout by
 * how many videos were watched today.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MysteryBoxManager : SingletonMonoBehaviour<MysteryBoxManager>
{
    /// <summary>
    /// The four tables map to Standard, Mini, Super and Gift in GetPrizesFromEnum; the Mini table
    /// is replaced by UpdateRewardBox.
    /// </summary>
    public MysteryBoxPrizeDistribution mysteryBoxPrizes = new MysteryBoxPrizeDistribution();
    public MysteryBoxPrizeDistribution mysteryBoxLite = new MysteryBoxPrizeDistribution();
    public MysteryBoxPrizeDistribution superMysteryBox = new MysteryBoxPrizeDistribution();
    public MysteryBoxPrizeDistribution giftMysteryBox = new MysteryBoxPrizeDistribution();
    /// <summary>
    /// Taken from the config's enabled flag and exposed by CanDisplayMysteryBoxReward.
    /// </summary>
    bool RewardBoxEnabled;

    public enum EMysteryBoxType
    {
        Standard,
        Mini,
        Super,
        Gift,
    }

    /// <summary>
    /// Maximum ad views, taken from the config in UpdateRewardBox.
    /// </summary>
    public int RewardBoxMax
    {
        get;
        set;
    }

    /// <summary>
    /// Normalises before any draw, so cumulative picks can compare against a 0..1 random value.
    /// </summary>
    public void Start()
    {
        NormaliseProbabilities(mysteryBoxPrizes);
        NormaliseProbabilities(mysteryBoxLite);
        NormaliseProbabilities(superMysteryBox);
        NormaliseProbabilities(giftMysteryBox);
    }

    /// <summary>
    /// Returns null for a value outside the four cases.
    /// </summary>
    MysteryBoxPrizeDistribution GetPrizesFromEnum(EMysteryBoxType type)
    {
        switch (type)
        {
            case EMysteryBoxType.Standard: return mysteryBoxPrizes;
            case EMysteryBoxType.Mini: return mysteryBoxLite;
            case EMysteryBoxType.Super: return superMysteryBox;
            case EMysteryBoxType.Gift: return giftMysteryBox;
        }
        return null;
    }
    
    /// <summary>
    /// Scales the prizes in each rarity to sum to 1, then scales the rarities themselves. Prize
    /// weights 2, 2, 4 become 0.25, 0.25, 0.5. Null rarities are skipped. A rarity whose prizes sum
    /// to 0 divides by zero and gets NaN weights.
    /// </summary>
    public void NormaliseProbabilities(MysteryBoxPrizeDistribution prizes)
    {
        var sumProb = 0f;
        for(int i = 0; i < prizes.m_rarities.Count; i++)
        {
            float sumInnerProb = 0f;
            if (prizes.m_rarities[i] != null)
            {
                sumProb += prizes.m_rarities[i].probability;
                for (int j = 0; j < prizes.m_rarities[i].prizes.Count; j++)
                {
                    sumInnerProb += prizes.m_rarities[i].prizes[j].probability;
                }

                // Exact float comparison, so sums such as 0.9999 are rescaled too, which only
                // nudges them to 1.
                if (sumInnerProb != 1f)
                {
                    for (int j = 0; j < prizes.m_rarities[i].prizes.Count; j++)
                    {
                        prizes.m_rarities[i].prizes[j].probability = prizes.m_rarities[i].prizes[j].probability / sumInnerProb;
                    }
                }
            }            
        }

        if (sumProb != 1f)
        {
            for (int i = 0; i < prizes.m_rarities.Count; i++)
            {
                if (prizes.m_rarities[i] != null)
                {
                    prizes.m_rarities[i].probability = prizes.m_rarities[i].probability / sumProb;
                }
            }
        }
    }
    
    public MysteryBoxPrizeDistribution.MysteryBoxPrize GenerateRandomPrize(EMysteryBoxType type = EMysteryBoxType.Standard)
    {
        //Pick rarity
        MysteryBoxPrizeDistribution prizes = GetPrizesFromEnum(type);

        // SelectCategory returns -1 when no rarity has weight, and the indexing below then throws.
        int RarityCat = SelectCategory(prizes);
        int CoinsAlreadyHad = 0;
        // Current token count for the selected character, used for the cap check below.
        SingletonMonoBehaviour<User>.Instance.GetSetting("Tokens_{0}".F(SingletonMonoBehaviour<CharacterManager>.Instance.CharacterName), out CoinsAlreadyHad);

        //Pick a random prize 
        float randPrize = UnityEngine.Random.value;
        float prob = 0f;
        for (int i = 0; i < prizes.m_rarities[RarityCat].prizes.Count; i++)
        {
            if (randPrize <= prob + prizes.m_rarities[RarityCat].prizes[i].probability)
            {
                // This is the selected random item
                prizes.m_rarities[RarityCat].prizes[i].quantityAwarded = UnityEngine.Random.Range(prizes.m_rarities[RarityCat].prizes[i].quantityMin,
                                                                                                  prizes.m_rarities[RarityCat].prizes[i].quantityMax);


                // At the token cap the draw is discarded and repeated from the Standard table
                // whatever the requested type; that retry can recurse again.
                if ((prizes.m_rarities[RarityCat].prizes[i].m_Id == "MysteryBox_Token") && (CoinsAlreadyHad >= SingletonMonoBehaviour<CharacterManager>.Instance.MaxTokens))
                {
                    //discard and return a smaller prize instead
                    return GenerateRandomPrize(EMysteryBoxType.Standard);
                }

                BrivaRo.Metrics.MetricsManager.LogEvent("GamePlay", "MysteryBoxPrize", new Dictionary<string, object>{
                   { "Category", prizes.m_rarities[RarityCat].m_Id },
                   { "Prize", prizes.m_rarities[RarityCat].prizes[i].m_Id },
                   { "Quantity",prizes.m_rarities[RarityCat].prizes[i].quantityAwarded.ToString()}
                   });


                // Returns the table's own entry, so the next draw of this prize overwrites
                // quantityAwarded.
                return prizes.m_rarities[RarityCat].prizes[i];
            }
            prob += prizes.m_rarities[RarityCat].prizes[i].probability;
        }
        //Something has gone wrong, return null;
        return null;
    }

    /// <summary>
    /// Ignored or zero-weight rarities get no share of the range. With weights 0.2 (ignored), 0.3
    /// and 0.5, the range is 0.8 and a roll of 0.4 lands on index 2.
    /// </summary>
    int SelectCategory(MysteryBoxPrizeDistribution prizes)
    {
        float[] rarities = new float[prizes.m_rarities.Count];
        float range = 0;
        float randCat;

        for (int i = 0; i < prizes.m_rarities.Count; i++)
        {
            if(prizes.m_rarities[i].ShouldBeIgnored() == false)
            {
                rarities[i] = prizes.m_rarities[i].probability;
                range += rarities[i];
            }
        }

        randCat = UnityEngine.Random.Range(0f, range);
        range = 0;
        for (int i = 0; i < rarities.Length; i++)
        {
            if (rarities[i] != 0)
            {
                range += rarities[i];
                if (randCat <= range)
                {
                    return i;
                }
            }      
        }
        return -1;
    }

    /// <summary>
    /// An id not listed here credits nothing, but UI values are still refreshed.
    /// </summary>
    public void RewardPlayerForPrize(MysteryBoxPrizeDistribution.MysteryBoxPrize prize)
    {


        switch (prize.m_Id)
        {
            case "MysteryBox_Jackpot":
            case "MysteryBox_Coin":
                SingletonMonoBehaviour<User>.Instance.IncrementSetting("Currency_Coins", prize.quantityAwarded);
                break;
            case "MysteryBox_Board":
                SingletonMonoBehaviour<User>.Instance.IncrementSetting("Boost_Skateboard", prize.quantityAwarded);
                break;
            case "MysteryBox_ScoreBoost":
                SingletonMonoBehaviour<User>.Instance.IncrementSetting("Boost_ScoreBoost", prize.quantityAwarded);
                break;
            case "MysteryBox_StartBoost":
                SingletonMonoBehaviour<User>.Instance.IncrementSetting("Boost_BoostStart", prize.quantityAwarded);
                break;
            case "MysteryBox_Token":
                int CoinsAlreadyHad = 0;
                SingletonMonoBehaviour<User>.Instance.GetSetting("Tokens_{0}".F(SingletonMonoBehaviour<CharacterManager>.Instance.CharacterName), out CoinsAlreadyHad);

                // Tokens are capped at MaxTokens: with a cap of 10, 8 held and 5 awarded, 2 are
                // added.
                var CoinsToSetTo = Mathf.Min(prize.quantityAwarded, SingletonMonoBehaviour<CharacterManager>.Instance.MaxTokens - CoinsAlreadyHad);


                SingletonMonoBehaviour<MiderelController>.Instance.AddTokens(CoinsToSetTo, true);
                break;
            case "MysteryBox_Gem":
                SingletonMonoBehaviour<User>.Instance.IncrementSetting("Currency_Gems", prize.quantityAwarded);
                break;
        }

        SingletonMonoBehaviour<UI>.Instance.UpdateValues();
    }

    internal void RewardDailyVideoAd()
    {
        
        // Below 4 views today a Mini box opens; otherwise gems are paid and the RewardBoxViews
        // setting is zeroed.
        if (SingletonMonoBehaviour<MiderelAdverts>.Instance.GetVideosViewedToday() < 4)
        {
            MysteryBoxRewardsPage.SetType(EMysteryBoxType.Mini);
            UISingletonScreen<MysteryBoxRewardsPage>.Instance.ShowMenu();
        }
        else
        {
            int gemReward = SingletonMonoBehaviour<GameController>.Instance.dailyVideoGemRewards;
            SingletonMonoBehaviour<User>.Instance.SetSetting("RewardBoxViews", 0);
            SingletonMonoBehaviour<User>.Instance.IncrementSetting("Currency_Gems", gemReward);

            UISingletonScreen<Message>.Instance.DisplaySimpleMessage(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("Congratulations"),
                string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("VideoRewardComplete"), gemReward));
        }
    }


    /// <summary>
    /// Uses the packaged config when no saved settings exist or the packaged timestamp is newer,
    /// and copies it into settings. With saved 100 and packaged 120, the packaged text wins.
    /// Otherwise the saved text is used.
    /// </summary>
    internal void UpdateRewardBox()
    {
        string rewardBoxInfo = null;

        long settingsTimestamp;
        bool settingsExistInPrefs = SingletonMonoBehaviour<User>.Instance.GetSetting("MysteryBoxSettingsTimestamp", out settingsTimestamp);

        //Check for precache first
        var testData = Resources.Load(Network.NetworkInitialiser.ClientBuildType + "/PreCached_LuckyDiceTimestamp") as TextAsset;
        long preCacheTimestamp = 0;
        if (testData != null)
        {
            // long.Parse throws if the packaged timestamp text is not a number.
            preCacheTimestamp = long.Parse(testData.text);
        }

        if (!settingsExistInPrefs || preCacheTimestamp > settingsTimestamp)
        {
            testData = Resources.Load(Network.NetworkInitialiser.ClientBuildType + "/PreCached_LuckyDice") as TextAsset;

            if (testData != null)
            {
                rewardBoxInfo = testData.text;
                
                SingletonMonoBehaviour<User>.Instance.SetSetting("MysteryBoxSettings", rewardBoxInfo);
                SingletonMonoBehaviour<User>.Instance.SetSetting("MysteryBoxSettingsTimestamp", preCacheTimestamp);
            }
            else
            {
                Debug.LogError("Unable to load precache for lucky dice.");
            }
        }
        else 
		{
            if (settingsExistInPrefs)
            {
                SingletonMonoBehaviour<User>.Instance.GetSetting("MysteryBoxSettings", out rewardBoxInfo);
            }
		}

        // The Mini table becomes a single rarity with probability 1. When the box is disabled that
        // rarity has no prizes, so a Mini draw finds nothing and GenerateRandomPrize returns null.
        if (rewardBoxInfo != null)
        {
            mysteryBoxLite.m_rarities.Clear();
            //Create miniboxprize
            MysteryBoxPrizeDistribution.Rarities dailyRare = new MysteryBoxPrizeDistribution.Rarities();
            dailyRare.probability = 1.0f;
            dailyRare.prizes = new List<MysteryBoxPrizeDistribution.MysteryBoxPrize>();

            var response = new EvneDor.MiderelTrollRace2.MysteryBox.MysteryBoxResponse();
            response.Deserialise((MiniJSON.Json.Deserialize(rewardBoxInfo) as Dictionary<string, object>));
            RewardBoxEnabled = response.IsEnabled;
            RewardBoxMax = response.MaxAdViews;

            if(RewardBoxEnabled == true)
            {
                for (int i = 0; i < response.PrizeList.Length; i++)
                {
                    MysteryBoxPrizeDistribution.MysteryBoxPrize entry = new MysteryBoxPrizeDistribution.MysteryBoxPrize();
                    entry.m_Id = response.PrizeList[i].prizeName;
                    entry.probability = (float)response.PrizeList[i].probability;
                    entry.quantityMax = response.PrizeList[i].quantityMax;
                    entry.quantityMin = response.PrizeList[i].quantityMin;

                    // The display model is chosen from the prize id.
                    entry.m_rewardModel = ModelFromID(response.PrizeList[i].prizeName);
                    dailyRare.prizes.Add(entry);
                }
            }
            mysteryBoxLite.m_rarities.Add(dailyRare);
        }
    }

    /// <summary>
    /// An id without a listed path logs an error before loading.
    /// </summary>
    private GameObject ModelFromID(string p)
    {
        string path = null;

        switch (p)
        {
            case "MysteryBox_Jackpot": path = "MysteryBox/JackPot"; break;
            case "MysteryBox_Coin": path = "MysteryBox/LootBag"; break;
            case "MysteryBox_Board": path = "MysteryBox/skateboard"; break;
            case "MysteryBox_ScoreBoost": path = "MysteryBox/Multiplier"; break;
            case "MysteryBox_StartBoost": path = "MysteryBox/Boost"; break;
            case "MysteryBox_Token": path = "MysteryBox/CharacterToken"; break;
            case "MysteryBox_Gem": path = "MysteryBox/Gems"; break;
        }

        if (path == null)
        {
            Debug.LogError("Could not find mesh for id {0}".F(p));
        }

        return (GameObject)Resources.Load(path);
    }

    internal bool CanDisplayMysteryBoxReward()
    {
        return RewardBoxEnabled;
    }
}
