/*
 * Builds a scrollable weekly ranked leaderboard with a countdown to the week's end, and offers
 * last week's result once per week. OnEnable resets the widgets. When the base page reports a
 * connection, OnConnected fetches the board, and _GenerateTopRunLeaderboardContent fills m_FFGrid
 * with one header tile per rank tier followed by that tier's entry tiles. The same method may send
 * a separate request for last week's rank; its callback stores m_LastWeeksScore and reveals the
 * collect button that SeeResults relies on. Update redraws the remaining-time label every frame
 * once the content build has set m_ShowTime.
 */
using UnityEngine;
using System;
using EvneDor;
using EvneDor.MiderelTrollRace2.LeaderboardOverride;
using EvneDor.Leaderboards.Standard;

public class TopRunsPage : SocialPageBase
{
    [Header("-= Colours =-")]
    [SerializeField]
    protected ColourData m_RowColour = new ColourData()
        {
            BgColor = new Color(0.77f, 0.77f, 0.77f, 1.0f),
            FgColor = new Color(1f,1f,1f,1f),
        };
    [SerializeField]
    protected ColourData m_MeRowColour = new ColourData()
        {
            BgColor = new Color(0.33f, 0.41f, 0.80f, 1.0f),
            FgColor = new Color(1f, 1f, 1f, 1f),
        };

    /// <summary>
    /// Per-tier header and alternating row colours, indexed by tier; tiers past the last element
    /// reuse the last one.
    /// </summary>
    [SerializeField]
    protected ColourDataRank[] kRankColours = new ColourDataRank[5];

    [Header("-= Other =-")]
    [SerializeField]
    protected GameObject m_HeaderTemplate;
    [SerializeField]
    protected GameObject m_CollectButton;
    [SerializeField]
    protected GameObject m_RemainingBar;
    [SerializeField]
    protected UILabel m_WeekNumberLabel;
    [SerializeField]
    protected UILabel m_RemainingLabel;
    /// <summary>
    /// Distance the grid is moved down after it is reset to its start position, applied once per
    /// content build.
    /// </summary>
    [SerializeField]
    private float m_RepositionOffset;


    [Header("-= China Vs World =-")]
    [SerializeField]
    protected GameObject m_WorldLogin;
    [SerializeField]
    protected GameObject m_ChinaLogin;
    [SerializeField]
    protected GameObject m_ChinaTemplate;
    [SerializeField]
    protected UILabel m_EnterNameLabel;
    [SerializeField]
    protected GameObject m_NetworkButton;

    [Header("-= Debug =-")]
    [SerializeField]
    protected string debugMedal;
    [SerializeField]
    protected int debugScore;

    /// <summary>
    /// Localised tier titles. They are static, so they are built on the first connection of any
    /// instance and kept, in that language, for the rest of the session.
    /// </summary>
    private static string[] m_RankNames;

    private DateTime m_EndTime;
    private int m_ThisWeek;
    /// <summary>
    /// Holds the most recent entry flagged IsMe; its only reader here is the collect-button check
    /// after the build.
    /// </summary>
    private LeaderboardEntry m_MeScore;
    /// <summary>
    /// Gates the per-frame countdown in Update; it is false from OnEnable until a board has been
    /// built.
    /// </summary>
    private bool m_ShowTime;
    /// <summary>
    /// Filled only by the last-week rank callback, which is also the only place that shows the
    /// collect button.
    /// </summary>
    private GetLastWeeksLeaderboardRankResponse m_LastWeeksScore;

    public override void OnEnable()
    {
        base.OnEnable();

        // The collect button and countdown start hidden; they reappear only once leaderboard data
        // or last week's rank has come back.
        m_CollectButton.SetActive(false);

        m_ChinaLogin.SetActive(false);
        m_WorldLogin.SetActive(true);

        m_WeekNumberLabel.text = "";

        // The network button is shown only while the achievement manager reports a signed-in user.
        m_NetworkButton.SetActive(FFAchievementManager.Instance.LoggedIn);

        m_ShowTime = false;
        m_RemainingLabel.gameObject.SetActive(false);
    }

    protected override void OnConnected()
    {
        base.OnConnected();

        if(m_RankNames == null)
        {
            m_RankNames = new string[4];

            m_RankNames[0] = LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Platinum);
            m_RankNames[1] = LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Gold);
            m_RankNames[2] = LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Silver);
            m_RankNames[3] = LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Bronze);
        }

        m_LoadingIndicator.SetActive(true);

        // The callback receives null on failure, which shows the refresh error instead of a board;
        // the loading indicator is hidden either way.
        LeaderboardHelper.GetRankedLeaderboard(true, delegate(WeeklyRankedLeaderboardResponse lResults) 
            {
                if (lResults == null)
                {
                    _DisplayError(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Error_LeaderboardRefreshing));
                }
                else
                {
                    _GenerateTopRunLeaderboardContent(lResults);
                }

                m_LoadingIndicator.SetActive(false);
                
            });
    }

    private void _GenerateTopRunLeaderboardContent(WeeklyRankedLeaderboardResponse lData)
    {
        int lWeek;

        // Old tiles are destroyed first, so a repeated connection rebuilds the list instead of
        // appending to it.
        Generic.DestroyChildren(m_FFGrid.transform);

        m_CollectButton.SetActive(false);

        User.Instance.GetSetting("TopRunWeek", out lWeek);
        // The stored TopRunWeek is compared with the week before the current one. For current week
        // 12, a stored 11 skips the request and shows the remaining bar, while any other stored
        // value asks the server for last week's rank.
        if (lWeek != lData.WeekNumber - 1) // Results from last week
        {
            m_RemainingBar.SetActive(false);
            
            // default
            m_CollectButton.SetActive(false);

            var request = new GetLastWeeksLeaderboardRank
            {
                fuzznetRequestCompleteCallback = delegate(FuzzNetRequest lReq)
                {
                    // On an error the warning is the only effect, so both the collect button and
                    // the remaining bar stay hidden.
                    if (lReq.fuzznetError != null)
                    {
                        MoonBug.LogWarning("[Leaderboards]Error getting last weeks score: " + lReq.fuzznetError.message);
                    }
                    else
                    {
                        var lResult = lReq.fuzznetResponse as GetLastWeeksLeaderboardRankResponse;

                        // A result whose week differs from the stored one has not been collected
                        // yet. With stored 9, a returned 11 keeps the result and shows the collect
                        // button, while a returned 9 shows the remaining bar instead.
                        if (lResult.WeekNumber != lWeek)
                        {
                            m_LastWeeksScore = lResult;
                            m_CollectButton.SetActive(true);
                        }
                        else
                        {
                            // default
                            m_CollectButton.SetActive(false);
                            m_RemainingBar.SetActive(true);
                        }
                    }
                }
            };

            GameController.Instance.selnoRelter.Send(request, new BasicFuzzNetter.Options() { networkErrorAsFuzzNetError = true });
        }
        else
        {
            m_CollectButton.SetActive(false);
            m_RemainingBar.SetActive(true);
        }

        m_ThisWeek = lData.WeekNumber;

        m_WeekNumberLabel.text = string.Format(LocalisationManager.Instance.GetLocalisation("Week_X"), lData.WeekNumber);

        // The end time is kept so Update can recompute the countdown every frame against the same
        // clock.
        m_EndTime = FuzzNetTime.EpochToDateTime(lData.CurrentWeekEndTime);
        TimeSpan lTimeSpan = m_EndTime - FuzzNetTime.UtcNow;

        // Whole days left are shown as a day count, so 2 days 5 hours reads as 2 days. Under a
        // day, or once the end has passed and Days is zero or negative, the readable time span is
        // shown instead.
        if (lTimeSpan.Days > 0)
        {
            m_RemainingLabel.text = string.Format(LocalisationManager.Instance.GetLocalisation("Missions_Left"),string.Format(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Days.ToString()), lTimeSpan.Days));
        }
        else
        {
            m_RemainingLabel.text = string.Format(LocalisationManager.Instance.GetLocalisation("Missions_Left"), lTimeSpan.ToReadableString());
        }

        m_ShowTime = true;

        // Each tier adds a header tile and then its entries to the same grid, so the grid is
        // ordered tier by tier.
        for (int i = 0; i < lData.Ranks.Length; ++i)
        {
            var lCurRanks = lData.Ranks[i].Entries;

            // Instantiate header tile
            GameObject lHeaderObj = (GameObject)Instantiate(m_HeaderTemplate);
            lHeaderObj.name = string.Format("LBHeader_{0}", i);

            // With five colour sets, tier index 7 is clamped to index 4.
            ColourDataRank lRankColours = kRankColours[Mathf.Min(i, kRankColours.Length - 1)];

            lHeaderObj.GetComponent<LeaderboardTile>().m_BackgroundSprite.color = lRankColours.Header.BgColor;

            Generic.ObjectAttach(lHeaderObj.transform, m_FFGrid.transform);

            UILabel lLabel = lHeaderObj.transform.FindInChildren("Title").GetComponent<UILabel>();
            UILabel lLabel2 = lHeaderObj.transform.FindInChildren("Best").GetComponent<UILabel>();

            // The header's second label shows the tier's RankBoundary through the Best_x format.
            lLabel2.text = string.Format(LocalisationManager.Instance.GetLocalisation("Best_x"), lData.Ranks[i].RankBoundary);
            lLabel2.color = lRankColours.Header.FgColor;

            // The first four tiers take Platinum, Gold, Silver and Bronze. Later tiers use Rank_x
            // with a one-based number, so i = 4 gives 5.
            lLabel.text = (i < m_RankNames.Length) ? m_RankNames[i] : string.Format(LocalisationManager.Instance.GetLocalisation("Rank_x"), i + 1);
            lLabel.color = lRankColours.Header.FgColor;

            for (int j = 0; j < lCurRanks.Length; ++j)
            {
                var lResult = lCurRanks[j];

                GameObject lObj = (GameObject)Instantiate(m_ListTemplate);
                lObj.name = string.Format("LBEntry_{0}", j);

                Generic.ObjectAttach(lObj.transform, m_FFGrid.transform);

                LeaderboardTile lTile = lObj.GetComponent<LeaderboardTile>();
                ColourData lLeadCols;
                // Row stripes alternate by position within the tier. Because j restarts at zero
                // for every tier, each tier's first row uses RowColour1.
                if(j % 2 == 0) lLeadCols = lRankColours.RowColour1;
                else lLeadCols = lRankColours.RowColour2;

                if(lResult.IsMe)
                {
                    m_MeScore = lResult;
                }

                // Both the stripe colours and the me-row colours go to the tile, together with
                // this page.
                lTile.Init(lResult, "",
                    lLeadCols.BgColor, lLeadCols.FgColor,
                    m_MeRowColour.BgColor, m_MeRowColour.FgColor,
                    this );
            }

        }
        // When no IsMe entry has been recorded, the collect button is hidden here; a last-week
        // callback that arrives later can still show it.
        if(m_MeScore == null)
        {
            m_CollectButton.SetActive(false);
        }
        // Dragging is enabled only when the response held at least one tier.
        if (lData.Ranks.Length != 0)
        {
            m_DragControll.SetActive(true);
        }

        // Layout runs after all tiles exist. The offset is subtracted after ResetPosition so the
        // shift starts from the reset position.
        m_ItemTable.Reposition();
        m_FFGrid.ResetPosition();
        m_FFGrid.transform.localPosition -= Vector3.up * m_RepositionOffset;

        m_LoadingIndicator.SetActive(false);
    }

    void Update()
    {
        // Rebuilds the label text every frame with the same day-or-time-span rule as the content
        // build, and toggles the label's active state only when it differs from m_ShowTime.
        if (m_ShowTime)
        {
            TimeSpan lTimeSpan = m_EndTime - FuzzNetTime.UtcNow;

            if (lTimeSpan.Days > 0)
            {
                m_RemainingLabel.text = string.Format(LocalisationManager.Instance.GetLocalisation("Missions_Left"), string.Format(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Days.ToString()), lTimeSpan.Days));
            }
            else
            {
                m_RemainingLabel.text = string.Format(LocalisationManager.Instance.GetLocalisation("Missions_Left"), lTimeSpan.ToReadableString());
            }

            if (!m_RemainingLabel.gameObject.activeInHierarchy)
            {
                m_RemainingLabel.gameObject.SetActive(true);
            }
        }
        else
        {
            if (m_RemainingLabel.gameObject.activeInHierarchy)
            {
                m_RemainingLabel.gameObject.SetActive(false);
            }
        }
    }

    public void SeeResults()
    {
        string lRank = null;

        m_CollectButton.SetActive(false);
        m_RemainingBar.SetActive(true);

        // Ranks 1 to 4 map to the untranslated names Platinum to Bronze; any other rank leaves
        // lRank null for ShowMenu.
        switch (m_LastWeeksScore.Rank)
        {
            case 1: lRank = "Platinum"; break;
            case 2: lRank = "Gold"; break;
            case 3: lRank = "Silver"; break;
            case 4: lRank = "Bronze"; break;
        }

        TopRunResults.Instance.ShowMenu(m_LastWeeksScore.OldScore, m_LastWeeksScore.WeekNumber, lRank);
    }

    public void LeaderboardButtonPressed()
    {
        Debug.Log("TopRunsPage: Leaderboard button pressed");
        FFAchievementManager.Instance.ShowLeaderboards();
    }
}
