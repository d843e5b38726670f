/*
 * Extension helpers that answer questions about a store item from its name and reward list. Tag
 * rewards are matched against CharacterManager's character names to decide which characters an
 * item belongs to. ItemReferenceReward entries are followed through StoreManager, so bundles
 * report the characters of the items they contain. Performance tags gate items on the detected
 * device level, and the remaining helpers derive sprite, texture and locale names by string rules
 * from the item name.
 */
using System.Collections.Generic;
using EvneDor.Store.Core;
using EvneDor.MiderelTrollRace2.StoreItems;

public static class StoreItemExtensions
	{
		/// <summary>
		/// Renames the generic icon names built by GetSpriteName to their graphic variants; names
		/// not listed pass through unchanged.
		/// </summary>
		private static Dictionary<string, string> m_IconMapping = new Dictionary<string, string>
		{
			{
				"Icon_DoubleCoins",
				"Icon_Graphic_DoubleCoins"
			},
			{
				"Icon_StarterPack",
				"Icon_Graphic_StarterPack"
			},
			{
				"Icon_CelebrityPack",
				"Icon_Graphic_CelebrityPack"
			},
			{
				"Icon_StarPack",
				"Icon_Graphic_StarPack"
			},
			{
				"Icon_SuperstarPack",
				"Icon_Graphic_SuperstarPack"
			},
			{
				"Icon_SuperstarSkaterPack",
				"Icon_Graphic_SuperstarSkaterPack"
			},
			{
				"Icon_ScoreBoost",
				"Icon_Graphic_ScoreBoost"
			},
			{
				"Icon_Skateboard",
				"Icon_Graphic_Skateboard"
			},
			{
				"Icon_BoostStart",
				"Icon_Graphic_BoostStart"
			},
			{
				"Icon_MysteryBox",
				"Icon_Graphic_MysteryBox"
			},
			{
				"Icon_Rocket",
				"Icon_Graphic_Rocket"
			},
			{
				"Icon_Magnet",
				"Icon_Graphic_Magnet"
			},
			{
				"Icon_ScoreMultiplier",
				"Icon_Graphic_ScoreMultiplier"
			},
			{
				"Icon_CoinMultiplier",
				"Icon_Graphic_CoinMultiplier"
			},
			{
				"Icon_CoinBag",
				"Icon_Graphic_CoinBag"
			},
			{
				"Icon_DoubleJump",
				"Icon_Graphic_DoubleJump"
			}
		};

		/// <summary>
		/// Items with no rewards, or a null or empty character, match every character; otherwise
		/// some tag reward must equal the character name exactly.
		/// </summary>
		public static bool CheckCharacter(this StoreItem pStoreItem, string pCharacter)
		{
			if (pStoreItem.Rewards == null || pStoreItem.Rewards.Length == 0 || string.IsNullOrEmpty(pCharacter))
			{
				return true;
			}
			for (int i = 0; i < pStoreItem.Rewards.Length; i++)
			{
				if (pStoreItem.Rewards[i] is ObjectTagRewardPackage && ((ObjectTagRewardPackage)pStoreItem.Rewards[i]).Tag == pCharacter)
				{
					return true;
				}
			}
			return false;
		}

		public static eAvatar[] GetCharacters(this StoreItem pStoreItem)
		{
			List<eAvatar> avatars = new List<eAvatar>();
			pStoreItem.GetCharacters(ref avatars);
			return avatars.ToArray();
		}

		/// <summary>
		/// Appends to the caller's list without duplicates and recurses into referenced items, so
		/// nested bundles contribute their characters. A tag missing from CharacterNames gives
		/// index -1, and TryConvertToAvatar decides whether that index converts.
		/// </summary>
		public static void GetCharacters(this StoreItem pStoreItem, ref List<eAvatar> avatars)
		{
			for (int i = 0; i < pStoreItem.Rewards.Length; i++)
			{
				ObjectTagRewardPackage objectTagRewardPackage = pStoreItem.Rewards[i] as ObjectTagRewardPackage;
				if (objectTagRewardPackage != null)
				{
					int pIndex = System.Array.IndexOf(SingletonMonoBehaviour<CharacterManager>.Instance.CharacterNames, objectTagRewardPackage.Tag);
					eAvatar eAvatar;
					if (SingletonMonoBehaviour<CharacterManager>.Instance.TryConvertToAvatar(pIndex, out eAvatar) && !avatars.Contains(eAvatar))
					{
						avatars.Add(eAvatar);
					}
				}
				ItemReferenceReward itemReferenceReward = pStoreItem.Rewards[i] as ItemReferenceReward;
				if (itemReferenceReward != null)
				{
					StoreItem storeItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemFromReference(itemReferenceReward);
					if (storeItem != null)
					{
						storeItem.GetCharacters(ref avatars);
					}
				}
			}
		}

		/// <summary>
		/// Shuffles the collected characters and returns the first enabled one; when pIncludeLocked
		/// is true it must also be unlocked. Returns null when no character qualifies.
		/// </summary>
		public static eAvatar? GetRandomCharacter(this StoreItem pStoreItem, bool pIncludeLocked)
		{
			List<eAvatar> avatars = new List<eAvatar>();
			pStoreItem.GetCharacters(ref avatars);
			avatars.Shuffle();
			for (int i = 0; i < avatars.Count; i++)
			{
				CharacterManager instance = SingletonMonoBehaviour<CharacterManager>.Instance;
				if (instance.IsCharacterEnabled((int)avatars[i]) && (!pIncludeLocked || instance.IsCharacterUnlocked((int)avatars[i])))
				{
					return avatars[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Only the first reward tagged Low, Medium or High decides, and other tags are skipped; an
		/// item with no such tag is allowed. Medium also passes while the level is still UNKNOWN.
		/// </summary>
		public static bool CheckPerformance(this StoreItem pStoreItem)
		{
			if (pStoreItem.Rewards == null || pStoreItem.Rewards.Length == 0)
			{
				return true;
			}
			for (int i = 0; i < pStoreItem.Rewards.Length; i++)
			{
				if (pStoreItem.Rewards[i] is ObjectTagRewardPackage)
				{
					string tag = ((ObjectTagRewardPackage)pStoreItem.Rewards[i]).Tag;
					if (tag != null)
					{
						switch (tag)
						{
						case "Low":
							if (SingletonMonoBehaviour<PerformanceDetector>.Instance.performanceLevel >= PerformanceDetector.PerformanceLevel.LOW)
							{
								return true;
							}
							return false;
						case "Medium":
							if (SingletonMonoBehaviour<PerformanceDetector>.Instance.performanceLevel == PerformanceDetector.PerformanceLevel.UNKNOWN || SingletonMonoBehaviour<PerformanceDetector>.Instance.performanceLevel >= PerformanceDetector.PerformanceLevel.MEDIUM)
							{
								return true;
							}
							return false;
						case "High":
							if (SingletonMonoBehaviour<PerformanceDetector>.Instance.performanceLevel == PerformanceDetector.PerformanceLevel.HIGH)
							{
								return true;
							}
							return false;
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Returns true on the first tag reward that names a listed character; unlike
		/// GetCharacters, it does not follow referenced items.
		/// </summary>
		public static bool HasKnownCharacters(this StoreItem pStoreItem)
		{
			for (int i = 0; i < pStoreItem.Rewards.Length; i++)
			{
				ObjectTagRewardPackage objectTagRewardPackage = pStoreItem.Rewards[i] as ObjectTagRewardPackage;
				if (objectTagRewardPackage != null && System.Array.IndexOf(SingletonMonoBehaviour<CharacterManager>.Instance.CharacterNames, objectTagRewardPackage.Tag) != -1)
				{
					return true;
				}
			}
			return false;
		}

		public static string GetGenericItemSpriteName(this StoreItem pStoreItem)
		{
			return "Icon_" + pStoreItem.Name;
		}

		/// <summary>
		/// Skateboards share one thumbnail path for every character; other items are looked up in
		/// the folder of the character at pCharacterIndex, for example Characters, then that name,
		/// then Thumbnails, then the item name.
		/// </summary>
		public static string GetClothingItemTexturePath(this StoreItem pStoreItem, int pCharacterIndex)
		{
			if (pStoreItem.Name.StartsWith("Skateboard"))
			{
				return "Thumbnails/" + pStoreItem.Name;
			}
			return $"Characters/{SingletonMonoBehaviour<CharacterManager>.Instance.CharacterNames[pCharacterIndex]}/Thumbnails/{pStoreItem.Name}";
		}

		public static string GetLocaleId(this StoreItem pStoreItem)
		{
			return GetLocalisedId(pStoreItem.Name);
		}

		/// <summary>
		/// Drops the last underscore and everything after it, so Hat_Red becomes Hat and A_B_C
		/// becomes A_B; skateboard names and names without an underscore are returned whole.
		/// </summary>
		public static string GetLocalisedId(string lStoreItemName)
		{
			if (lStoreItemName.StartsWith("Skateboard") || lStoreItemName.LastIndexOf("_") < 0)
			{
				return lStoreItemName;
			}
			return lStoreItemName.Substring(0, lStoreItemName.LastIndexOf("_"));
		}

		/// <summary>
		/// One named item always uses the coins_stack icon. Items not paid by in-app purchase use
		/// only the part of the name before the first underscore, so Magnet_2 gives Icon_Magnet and
		/// then Icon_Graphic_Magnet through the mapping. Items whose first cost is an
		/// InAppPurchaseCost keep their full name.
		/// </summary>
		public static string GetSpriteName(this StoreItem lStoreItem)
		{
			string text = "";
			if (lStoreItem.Name.Equals("IAP_FreeChinaCoins"))
			{
				text = $"Icon_{"coins_stack"}";
			}
			else if ((lStoreItem.Costs == null || lStoreItem.Costs.Length == 0 || !(lStoreItem.Costs[0] is InAppPurchaseCost)) && lStoreItem.Name.Contains("_"))
			{
				text = $"Icon_{lStoreItem.Name.Split('_')[0]}";
			}
			else
			{
				text = $"Icon_{lStoreItem.Name}";
			}
			if (m_IconMapping.ContainsKey(text))
			{
				text = m_IconMapping[text];
			}
			return text;
		}
	}
