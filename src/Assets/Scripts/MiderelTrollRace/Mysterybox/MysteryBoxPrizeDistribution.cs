/*
 * Serializable data for a two-level prize table: a list of weighted rarity categories, each
 * holding weighted prizes with quantity ranges and display assets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class MysteryBoxPrizeDistribution
{
    [System.Serializable]
    public class MysteryBoxPrize
    {
        public string m_Id = "_Platform";

        public UIAtlas m_atlas;
        public string m_atlasSprite;
        public GameObject m_rewardModel;

        /// <summary>
        /// Relative weight within its rarity; the manager rescales it.
        /// </summary>
        public float probability;
        public int quantityMin;
        public int quantityMax;
        /// <summary>
        /// Runtime result of the last draw, hidden from the inspector.
        /// </summary>
        [HideInInspector]
        public int quantityAwarded;

        public void SetSpriteName(string name)
        {
            m_atlasSprite = name;
        }
    }

    public enum eJackPotType
    {
        None = 0,
        NormalJackpot,
        DailyEventJackpot,
    }

    [System.Serializable]
    public class Rarities
    {
        public string m_Id = "_Platform";

        public Color m_CategoryColour;
        public float probability;
        public float prizePanelScale;
        public List<MysteryBoxPrize> prizes;
        [Tooltip("On JackPot daily bonus days the some of the poorer mystery boxes should be ignored.")]
        public eJackPotType jackpotType;

        /// <summary>
        /// None is never ignored. During a MysteryBoxBonus event normal jackpots are skipped; with
        /// any other event or none, daily-event jackpots are skipped.
        /// </summary>
        public bool ShouldBeIgnored()
        {
            if (jackpotType == eJackPotType.None)
            {
                return false;
            }

            if (SingletonMonoBehaviour<DailyEventManager>.Instance.currentEvent != null)
            {
                if ((SingletonMonoBehaviour<DailyEventManager>.Instance.currentEvent.type == eDailyEventType.MysteryBoxBonus))
                {
                    return jackpotType == eJackPotType.NormalJackpot;   
                }
                else
                {
                    return jackpotType == eJackPotType.DailyEventJackpot;   
                }
            }
            return jackpotType == eJackPotType.DailyEventJackpot;
        }
    }

    /// <summary>
    /// Rarity categories drawn from by weight.
    /// </summary>
    public List<Rarities> m_rarities;
}
