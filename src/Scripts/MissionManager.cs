// Deals missions from the scene's pool into groups (the top mission of each
// group is the active one), counts the run's events into them, lists those completed in the run for the end screen,
// and turns mission points into levels, the level being the player's score multiplier. Kept in User's settings.
using System;
using System.Collections.Generic;
using EvneDor.Store.Core;
using MiniJSON;
using UnityEngine;

public class MissionManager : SingletonMonoBehaviour<MissionManager>
{
    public static class EMissionLength
    {
        // A mission that must be done within one run.
        public const Mission.EMissionLength EPISODE = Mission.EMissionLength.k_oneSession;
    }

    public delegate void MissionCompleteHandler(Mission pCompleted, Mission pNext);

    public event MissionCompleteHandler OnMissionComplete;

    public Mission[] m_MissionPool;
    public int m_GroupCount = 3;
    public int[] m_PointsForLevel = { 3, 4, 5, 6, 7, 8, 9, 10 };
    public int m_SkipCost = 5;

    private MissionGroup[] m_Groups;
    private List<Mission> m_CompletedLastRun = new List<Mission>();
    private Mission m_IAPMission;

    public int CurrentLevel
    {
        get { return Read("ScoreMultiplier", 1); }
    }

    public int CurrentScore
    {
        get { return Read("MissionScore", 0); }
    }

    public int PointsForCurrentLevel
    {
        get { return m_PointsForLevel[Mathf.Clamp(CurrentLevel - 1, 0, m_PointsForLevel.Length - 1)]; }
    }

    // Gems to skip a mission.
    public int CurrentCost
    {
        get { return m_SkipCost; }
    }

    #region Missions
    // The game runs offline: the missions are the saved groups, or groups dealt from the pool.
    public void GetFromServer()
    {
        GetActiveMissions();
        FindActiveMissionForIAPPack();
    }

    public MissionGroup[] GetActiveMissions()
    {
        if (m_Groups == null)
        {
            m_Groups = new MissionGroup[m_GroupCount];
            for (int i = 0; i < m_Groups.Length; i++)
            {
                string lJson;
                m_Groups[i] = new MissionGroup { m_debugName = "Group" + i };
                if (SingletonMonoBehaviour<User>.Instance.GetSetting("MissionGroup" + i, out lJson))
                {
                    m_Groups[i].FromJSON(lJson);
                }
                m_Groups[i].PopulateNulls();
                // A mission left complete at the top (the game was closed before the end screen paid it) is paid at the next one.
                if (m_Groups[i].TopMission.IsComplete())
                {
                    m_Groups[i].TopMission.SetFromUserStore(0, true);
                    m_CompletedLastRun.Add(m_Groups[i].TopMission);
                }
            }
            SaveActiveMissionGroups(false);
        }
        return m_Groups;
    }

    public Mission GetMissionFromPool(string pName)
    {
        Mission lMission = Array.Find(m_MissionPool ?? new Mission[0], lPooled => lPooled.m_Name == pName);
        return lMission != null ? lMission.Clone() : null;
    }

    // A fresh mission for group pGroup, one that no group holds yet when the pool allows.
    public Mission PopRandomPooledMission(int pGroup)
    {
        List<Mission> lFree = new List<Mission>();
        foreach (Mission lMission in m_MissionPool ?? new Mission[0])
        {
            if (!IsDealt(lMission.m_Name))
            {
                lFree.Add(lMission);
            }
        }
        if (lFree.Count == 0 && m_MissionPool != null && m_MissionPool.Length > 0)
        {
            lFree.AddRange(m_MissionPool);
        }
        Mission lNew = lFree.Count > 0 ? lFree[UnityEngine.Random.Range(0, lFree.Count)].Clone() : new Mission();
        lNew.ResetMission();
        return lNew;
    }

    public void SaveActiveMissionGroups(bool pCommit)
    {
        User lUser = SingletonMonoBehaviour<User>.Instance;
        for (int i = 0; m_Groups != null && i < m_Groups.Length; i++)
        {
            JSONBuilder lJson = new JSONBuilder();
            m_Groups[i].ToJSON(lJson);
            lUser.SetSetting("MissionGroup" + i, lJson.ToString());
        }
        if (m_IAPMission != null)
        {
            JSONBuilder lJson = new JSONBuilder();
            m_IAPMission.ParametersToJSON(lJson);
            lUser.SetSetting("ActiveIAPMission", lJson.ToString());
        }
        if (pCommit)
        {
            lUser.TryCommitChanges();
        }
    }
    #endregion

    #region Counting the run's events
    public void IncrementMissionScore(Mission.EObjectiveType pType, int pAmount)
    {
        ForEachActive(pType, lMission => lMission.IncrementMissionScore(pAmount));
    }

    public void UsedPickup(ePickups pPickup, int pAmount)
    {
        ForEachActive(Mission.EObjectiveType.k_collectSpeficicPickup, lMission => lMission.UsedPickup(pPickup, pAmount));
    }

    public void SetGrindCombo(int pCombo)
    {
        ForEachActive(Mission.EObjectiveType.k_grindCombo, lMission => lMission.SetGrindComboMax(pCombo));
    }

    public void StartTimedMission(Mission.EObjectiveType pType)
    {
        ForEachActive(pType, lMission => lMission.StartTimedMission());
    }

    public void StopTimedMission(Mission.EObjectiveType pType)
    {
        ForEachActive(pType, lMission => lMission.StopTimedMission());
    }

    public void ResetTimedMission(Mission.EObjectiveType pType)
    {
        ForEachActive(pType, lMission => lMission.ResetTimedMission());
    }

    public void StartSkateboard()
    {
        ForEachActive(Mission.EObjectiveType.k_skateboardNoCrash, lMission => lMission.StartSkateboard());
    }

    public void CancelSkateboard()
    {
        ForEachActive(Mission.EObjectiveType.k_skateboardNoCrash, lMission => lMission.CancelSkateboard());
    }

    // A coin was picked up: the "no coins" distance starts again.
    public void CoinCollected()
    {
        ForEachActive(Mission.EObjectiveType.k_noCoinsDistance, lMission => lMission.ResetProgress());
    }

    // Shows the active missions still to do, with their progress.
    public void ToastCurrentProgress()
    {
        foreach (MissionGroup lGroup in GetActiveMissions())
        {
            if (!lGroup.TopMission.IsComplete())
            {
                lGroup.TopMission.PushToast();
            }
        }
    }

    private void Update()
    {
        ForEachActive(null, lMission => lMission.UpdateTimedMission());
    }

    private void ForEachActive(Mission.EObjectiveType? pType, Action<Mission> pCount)
    {
        if (m_Groups == null)
        {
            return;
        }
        List<Mission> lActive = new List<Mission>();
        foreach (MissionGroup lGroup in m_Groups)
        {
            lActive.Add(lGroup.TopMission);
        }
        if (m_IAPMission != null)
        {
            lActive.Add(m_IAPMission);
        }
        foreach (Mission lMission in lActive)
        {
            if (pType == null || lMission.m_ObjectiveType == pType.Value)
            {
                bool lWasComplete = lMission.IsComplete();
                pCount(lMission);
                if (!lWasComplete && lMission.IsComplete() && lMission != m_IAPMission)
                {
                    m_CompletedLastRun.Add(lMission);
                }
            }
        }
    }
    #endregion

    #region End of run
    // The end screen works through a list of its own.
    public List<Mission> GetCompletedLastRun()
    {
        return new List<Mission>(m_CompletedLastRun);
    }

    // The end screen is done with the run's missions: those still at the top of their group leave it.
    public void ClearSessionList()
    {
        foreach (Mission lMission in m_CompletedLastRun)
        {
            PostGameComplete(lMission);
        }
        m_CompletedLastRun.Clear();
    }

    // Missions that must be done in one run start again.
    public void ResetSessionProgress()
    {
        foreach (MissionGroup lGroup in GetActiveMissions())
        {
            lGroup.ResetSessionProgress();
        }
        SaveActiveMissionGroups(false);
    }

    // A completed mission leaves its group; a new one joins at the back.
    public void PostGameComplete(Mission pMission)
    {
        MissionGroup[] lGroups = GetActiveMissions();
        for (int i = 0; i < lGroups.Length; i++)
        {
            if (lGroups[i].TopMission == pMission)
            {
                Mission lNext = PopRandomPooledMission(i);
                lGroups[i].PushMission(lNext);
                SaveActiveMissionGroups(false);
                if (OnMissionComplete != null)
                {
                    OnMissionComplete(pMission, lNext);
                }
                return;
            }
        }
    }

    public void AwardBonus(Mission pMission)
    {
        User lUser = SingletonMonoBehaviour<User>.Instance;
        switch (pMission.m_Bonus)
        {
            case Mission.EMissionBonus.Gems:
                lUser.IncrementSetting("Currency_Gems", pMission.m_BonusCount);
                break;
            case Mission.EMissionBonus.Coins:
                lUser.IncrementSetting("Currency_Coins", pMission.m_BonusCount);
                break;
            case Mission.EMissionBonus.MysteryBox_Green:
            case Mission.EMissionBonus.MysteryBox_Red:
            case Mission.EMissionBonus.MysteryBox_Gold:
                MiderelController lMiderel = SingletonMonoBehaviour<MiderelController>.Instance;
                lMiderel.MysteryBoxesCollected += Mathf.Max(1, pMission.m_BonusCount);
                if (pMission.m_Bonus == Mission.EMissionBonus.MysteryBox_Gold)
                {
                    lMiderel.SuperMysteryBoxesCollected += Mathf.Max(1, pMission.m_BonusCount);
                    MysteryBoxRewardsPage.SetType(MysteryBoxManager.EMysteryBoxType.Super);
                }
                break;
        }
    }

    // Mission points fill the level; a full level raises the score multiplier, up to the player's maximum.
    public void IncreaseMissionScore(int pPoints)
    {
        User lUser = SingletonMonoBehaviour<User>.Instance;
        int lScore = CurrentScore + pPoints;
        while (lScore >= PointsForCurrentLevel)
        {
            lScore -= PointsForCurrentLevel;
            MiderelController lMiderel = SingletonMonoBehaviour<MiderelController>.Instance;
            int lLevel = lMiderel != null ? Mathf.Min(CurrentLevel + 1, lMiderel.m_maxScoreMultiplier) : CurrentLevel + 1;
            lUser.SetSetting("ScoreMultiplier", lLevel);
            if (lMiderel != null)
            {
                lMiderel.CurrentScoreMultiplierRaw = lLevel;
            }
        }
        lUser.SetSetting("MissionScore", lScore);
    }

    // Pays gems to skip a mission: it counts as done and a new one joins the group, which is returned. Null when the gems
    // fall short.
    public Mission SkipMission(Mission pMission, Action pRetry)
    {
        User lUser = SingletonMonoBehaviour<User>.Instance;
        MissionGroup[] lGroups = GetActiveMissions();
        int lGroup = Array.FindIndex(lGroups, lCandidate => lCandidate.TopMission == pMission);
        if (lGroup < 0)
        {
            return null;
        }
        if (lUser.DecrementSetting("Currency_Gems", CurrentCost) < 0)
        {
            NeedMorePopup.Instance.DisplayPanel(NeedMorePopup.ECurrencyType.Gems, CurrentCost, pRetry);
            return null;
        }
        pMission.SkipMission();
        IncreaseMissionScore(pMission.GetPoints());
        Mission lNext = PopRandomPooledMission(lGroup);
        lGroups[lGroup].PushMission(lNext);
        SaveActiveMissionGroups(false);
        return lNext;
    }
    #endregion

    #region Missions that unlock in-app packs
    // The mission that unlocks a pack: the pool's mission named by the pack's meta tag.
    public Mission GetMissionFromStoreItem(StoreItem pItem)
    {
        if (m_IAPMission != null && m_IAPMission.m_Name == pItem.MetaTag)
        {
            return m_IAPMission;
        }
        return GetMissionFromPool(pItem.MetaTag) ?? new Mission();
    }

    // Makes the mission of the first pack not yet bought the one that counts.
    public void FindActiveMissionForIAPPack()
    {
        m_IAPMission = null;
        StoreManager lStore = SingletonMonoBehaviour<StoreManager>.Instance;
        StoreFront lFront = lStore != null ? lStore.FindStoreFront("BoostIAP") : null;
        if (lFront == null)
        {
            return;
        }
        foreach (StoreItem lItem in lFront.Items)
        {
            if (lItem.ItemEnabled && !SingletonMonoBehaviour<User>.Instance.CheckPurchase(lItem.ItemId) && GetMissionFromPool(lItem.MetaTag) != null)
            {
                m_IAPMission = GetMissionFromPool(lItem.MetaTag);
                string lJson;
                if (SingletonMonoBehaviour<User>.Instance.GetSetting("ActiveIAPMission", out lJson))
                {
                    Dictionary<string, object> lSaved = Json.Deserialize(lJson) as Dictionary<string, object>;
                    if (lSaved != null && (lSaved["m_Name"] as string) == m_IAPMission.m_Name)
                    {
                        m_IAPMission.RestoreFromJSON(lSaved);
                    }
                }
                return;
            }
        }
    }
    #endregion

    private bool IsDealt(string pName)
    {
        foreach (MissionGroup lGroup in m_Groups ?? new MissionGroup[0])
        {
            foreach (Mission lMission in lGroup != null ? lGroup.Missions : new Mission[0])
            {
                if (lMission != null && lMission.m_Name == pName)
                {
                    return true;
                }
            }
        }
        return false;
    }

    private static int Read(string pKey, int pDefault)
    {
        int lValue;
        return SingletonMonoBehaviour<User>.Instance.GetSetting(pKey, out lValue) ? lValue : pDefault;
    }
}
