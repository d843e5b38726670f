/*
 * Turns purchased outfit items and skateboard upgrades into gameplay power values and exposes them
 * as multipliers or bonus scores. The configured lists m_OutfitPowers and m_SkateboardPowers are
 * searched by item name. RegisterOutfit and RegisterSkateboard rebuild the active dictionaries,
 * and the query methods read only those dictionaries, so results reflect the last registration.
 * Values are percentages, so 20 gives 1.2 from a boosting method and 0.8 from a reducing one.
 * Awake creates the dictionaries, and Start caches the endless HUD page used for bonus scores.
 */
using UnityEngine;
using System.Collections.Generic;
using EvneDor.Store.Core;

public enum eOutfitPower
{
    None = 0,
    DoubleJumpTimer,
    ManualTimer,
    MagnetTimer,
    PointsDistance,
    PointsDuckJump,
    ScoreMultiplierTimer,
    CoinMultiplierTimer,
    SurvivorTimer,
    ScyllaTimer,
    WingSuitTimer,
    SkateboardTimer,
    SkateboardCooldownTimer
}

public class OutfitPowerManager : SingletonMonoBehaviour<OutfitPowerManager>
{
    [System.Serializable]
    public class OutfitPower
    {
        public eOutfitPower m_PowerType;
        public int m_Value;
        public string m_Name = "";

        /// <summary>
        /// Copies only type and value and leaves m_Name empty. These copies live in
        /// m_CurrentPowers, which is keyed by type.
        /// </summary>
        public OutfitPower(OutfitPower lPower)
        {
            this.m_PowerType = lPower.m_PowerType;
            this.m_Value = lPower.m_Value;
        }

        public OutfitPower(string lName)
        {
            this.m_Name = lName;
        }
    }

    [System.Serializable]
    public class SkateboardPower
    {
        public eSkateboardPower m_PowerType;
        public int m_Value;
        public float m_ValueFloat;
        public int m_Upgrade;
        public GameObject m_Particles;
        public string m_Name = "";

        public SkateboardPower(SkateboardPower lPower)
        {
            this.m_PowerType = lPower.m_PowerType;
            this.m_Value = lPower.m_Value;
            this.m_ValueFloat = lPower.m_ValueFloat;
            this.m_Upgrade = lPower.m_Upgrade;
            this.m_Particles = lPower.m_Particles;
        }

        public SkateboardPower(string lName, int lUpgrade)
        {
            this.m_Name = lName;
            this.m_Upgrade = lUpgrade;
        }
    }

    public List<OutfitPower> m_OutfitPowers;
    public List<SkateboardPower> m_SkateboardPowers;

    /// <summary>
    /// Holds one entry per power type. Values from several worn items of the same type are summed
    /// here.
    /// </summary>
    private Dictionary<eOutfitPower, OutfitPower> m_CurrentPowers;
    /// <summary>
    /// Holds one entry per skateboard power type, filled by RegisterSkateboard.
    /// </summary>
    private Dictionary<eSkateboardPower, SkateboardPower> m_CurrentSkateboardPower;
    private HUDEndlessPage m_HUDEndlessPage;

    public override void Awake()
    {
        base.Awake();

        //clear
        m_CurrentPowers = new Dictionary<eOutfitPower, OutfitPower>();
        m_CurrentSkateboardPower = new Dictionary<eSkateboardPower, SkateboardPower>();
    }

    public void Start()
    {
        m_HUDEndlessPage = SingletonMonoBehaviour<UI>.Instance.GetHUDEndlessPage;
    }

    //Get the power of a type
    public OutfitPower GetPower(string lName)
    {
        // Returns the first configured power whose name matches, or null for an empty name or no
        // match.
        if (!string.IsNullOrEmpty(lName))
        {
            for (int i = 0; i < m_OutfitPowers.Count; ++i)
            {
                if (m_OutfitPowers[i].m_Name == lName)
                {
                    return m_OutfitPowers[i];
                }
            }
        }
        return null;
    }

    //Register the outfit
    public void RegisterOutfit(Dictionary<string, string> lOutfit)
    {
        //clear
        m_CurrentPowers.Clear();

        OutfitPower lOutfitPower = null;
        foreach (KeyValuePair<string, string> lKeyPair in lOutfit)
        {
            string lItemName = lKeyPair.Value;
            // Headgear entries are looked up with an "_Upgrade1" suffix, so a value "Cap" is
            // checked as "Cap_Upgrade1".
            if (lKeyPair.Key == "Headgear")
            {
                lItemName += "_Upgrade1";
            }

            if (SingletonMonoBehaviour<User>.Instance.CheckPurchase(lItemName))
            {
                lOutfitPower = GetPower(lItemName);
                if (lOutfitPower != null)
                {
                    if (!m_CurrentPowers.ContainsKey(lOutfitPower.m_PowerType))
                    {
                        // Stores a copy, so the summing below never changes the configured entry
                        // in m_OutfitPowers.
                        m_CurrentPowers.Add(lOutfitPower.m_PowerType, new OutfitPower(lOutfitPower));
                    }
                    else
                    {
                        // Example: two worn items with MagnetTimer values 10 and 15 sum to 25, and
                        // PickupPower(Magnet) then returns 1.25.
                        m_CurrentPowers[lOutfitPower.m_PowerType].m_Value += lOutfitPower.m_Value;
                    }
                }
            }
        }
    }

    //Picup power effect
    public float PickupPower(ePickups lPickup)
    {
        // Pickups with no mapping, or whose power is not worn, fall through to a neutral 1.0.
        eOutfitPower lOutPower = eOutfitPower.None;

        switch (lPickup)
        {
            case ePickups.Magnet:
                lOutPower = eOutfitPower.MagnetTimer;
                break;
            case ePickups.DoubleJump:
                lOutPower = eOutfitPower.DoubleJumpTimer;
                break;
            case ePickups.ScoreMultiplier:
                lOutPower = eOutfitPower.ScoreMultiplierTimer;
                break;
            case ePickups.CoinMultiplier:
                lOutPower = eOutfitPower.CoinMultiplierTimer;
                break;
            case ePickups.Rocket:
                lOutPower = eOutfitPower.WingSuitTimer;
                break;
            case ePickups.Skateboard:
                lOutPower = eOutfitPower.SkateboardTimer;
                break;
        }

        if (lOutPower != eOutfitPower.None)
        {
            if (m_CurrentPowers.ContainsKey(lOutPower))
            {
                return ((float)m_CurrentPowers[lOutPower].m_Value * 0.01f) + 1.0f;
            }
        }

        return 1.0f;
    }

    //Pickup powers effects
    public void DistancePower()
    {
        if (m_CurrentPowers.ContainsKey(eOutfitPower.PointsDistance))
        {
            // Adds a bonus score equal to the summed value, and does nothing when no worn item has
            // this power.
            m_HUDEndlessPage.SpawnSubScore(m_CurrentPowers[eOutfitPower.PointsDistance].m_Value);
        }
    }

    public void DuckJunmpPower()
    {
        if (m_CurrentPowers.ContainsKey(eOutfitPower.PointsDuckJump))
        {
            m_HUDEndlessPage.SpawnSubScore(m_CurrentPowers[eOutfitPower.PointsDuckJump].m_Value);
        }
    }

    public float ManualPower()
    {
        if (m_CurrentPowers.ContainsKey(eOutfitPower.ManualTimer))
        {
            return ((float)m_CurrentPowers[eOutfitPower.ManualTimer].m_Value * 0.01f) + 1.0f;
        }
        return 1.0f;
    }

    public float ScyllaPower()
    {
        if (m_CurrentPowers.ContainsKey(eOutfitPower.ScyllaTimer))
        {
            // Reducing factor: a value of 30 gives 0.7.
            return 1.0f - ((float)m_CurrentPowers[eOutfitPower.ScyllaTimer].m_Value * 0.01f);
        }
        return 1.0f;
    }

    public float SkateboardCooldownPower()
    {
        if (m_CurrentPowers.ContainsKey(eOutfitPower.SkateboardCooldownTimer))
        {
            return 1.0f - ((float)m_CurrentPowers[eOutfitPower.SkateboardCooldownTimer].m_Value * 0.01f);
        }

        return 1.0f;
    }


    //Get skateboard power
    public SkateboardPower GetSkateboardPower(string lName)
    {
        if (!string.IsNullOrEmpty(lName))
        {
            for (int i = 0; i < m_SkateboardPowers.Count; ++i)
            {
                if (m_SkateboardPowers[i].m_Name == lName)
                {
                    return m_SkateboardPowers[i];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Tries the names lName_Upgrade0 through lName_Upgrade2, for example "Board_Upgrade0". A level
    /// counts if its store item under "Skateboard" was purchased or has no costs, and its
    /// configured power, if one exists, is added. The three levels must have distinct power types,
    /// because Dictionary.Add throws ArgumentException on a repeated key. Returns true only when
    /// more than one level matched.
    /// </summary>
    public bool RegisterSkateboard(string lName)
    {
        //clear
        m_CurrentSkateboardPower.Clear();

        string lItemName = "";
        SkateboardPower lSkateboardPower = null;
        int lSkateboardCount = 0;

        for (int i = 0; i < 3; ++i)
        {
            lItemName = string.Format("{0}_Upgrade{1}", lName, i.ToString());

            StoreItem lStoreItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName("Skateboard", lItemName);
            if (lStoreItem != null)
            {
                if (SingletonMonoBehaviour<User>.Instance.CheckPurchase(lStoreItem.ItemId) || lStoreItem.Costs.Length == 0)
                {
                    lSkateboardPower = GetSkateboardPower(lItemName);
                    if (lSkateboardPower != null)
                    {
                        lSkateboardCount++;
                        // Adds the configured entry itself, not a copy.
                        m_CurrentSkateboardPower.Add(lSkateboardPower.m_PowerType, lSkateboardPower);
                    }
                }
            }
        }

        if (lSkateboardCount > 1)
        {
            return true;
        }
        
        return false;
    }

    public GameObject SkateboardTrail()
    {
        // Returns the particle prefab of the TrailEffect power, or null when that power is not
        // active.
        if (m_CurrentSkateboardPower.ContainsKey(eSkateboardPower.TrailEffect))
        {
            return m_CurrentSkateboardPower[eSkateboardPower.TrailEffect].m_Particles;
        }
        return null;
    }

    public bool SkateboardPowerActive(eSkateboardPower lType)
    {
        return m_CurrentSkateboardPower.ContainsKey(lType);
    }

    public int SkateboardPowerValue(eSkateboardPower lType)
    {
        // Returns 0 when the power is not active.
        if (m_CurrentSkateboardPower.Count > 0)
        {
            if (m_CurrentSkateboardPower.ContainsKey(lType))
            {
                return m_CurrentSkateboardPower[lType].m_Value;
            }
        }
        return 0;
    }
}
