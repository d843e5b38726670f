using EvneDor.Leaderboards.Standard;
using EvneDor.UserAccount.Common;
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Leaderboard row showing a user's score and run count, with collect and poke options on other
/// users' rows.
/// </summary>
public class RunCountLeaderboardTile : LeaderboardTile
{
    [SerializeField]
    private UIButton m_CollectButton;
    [SerializeField]
    private GameObject m_RunsPanel;
    [SerializeField]
    private ClippedProgressBar m_Progress;

    [SerializeField]
    private UIButton m_Poke;

    [SerializeField]
    private UILabel m_RunCountLabel;

    // The run count stuff here is a special case since we're changing the API!
    public virtual void Init(BasicSocialUserInformation lData, int lRuns, string lRank, Color lRowColour, Color lRowFgColor, EventDelegate lOnCollect, EventDelegate lOnPoke, MonoBehaviour lCoroutineOwner = null)
    {
        Debug.LogError("You're running the old deprecated leaderboard code. this needs to be checked and removed.");
        // The legacy overload forwards a score of 0 and always treats the row as someone else's.
        Init(lData, lRuns, 0, lRank, lRowColour, lRowFgColor, lOnCollect, lOnPoke, false, lCoroutineOwner);
    }

    public virtual void Init(LeaderboardEntry lLeaderboardData, int lRuns, int lPosition, Color lRowColour, Color lRowFgColour, EventDelegate lOnCollect, EventDelegate lOnPoke, MonoBehaviour lCoroutineOwner = null)
    {
        // The rank is shown as "N. ", so position 3 becomes "3. ".
        Init(lLeaderboardData.User, lRuns, lLeaderboardData.Score, lPosition.ToString()+". ", lRowColour, lRowFgColour,  lOnCollect,  lOnPoke, lLeaderboardData.IsMe, lCoroutineOwner);
    }

    public virtual void Init(BasicSocialUserInformation lData, int lRuns, int lScore, string lRank, Color lRowColour, Color lRowFgColor, EventDelegate lOnCollect, EventDelegate lOnPoke, bool lIsMe = false, MonoBehaviour lCoroutineOwner = null)
    {
        // The profile picture download runs on this tile unless another coroutine owner is given.
        if (lCoroutineOwner == null)
        {
            lCoroutineOwner = this;
        }

        // Set the user name and text colour
        m_PlayerName.text = lData.DisplayName;
        m_PlayerName.color = lRowFgColor;

        // Get the run counts ready for collection/display
        if (m_RunCountLabel != null)
        {
            // 50 is the run target. The same value gates the collect button and scales the
            // progress bar below.
            m_RunCountLabel.text = string.Format(LocalisationManager.Instance.GetLocalisation("Runs"), lRuns.ToString(), 50.ToString());
            m_RunCountLabel.color = lRowFgColor;
        }

        // Set the user's score and text colour
        if (m_ResultLabel != null)
        {
            m_ResultLabel.text = lScore.ToString();
        }

        // Set the rank position and text colour
        if (m_PlayerPos != null)
        {
            m_PlayerPos.text = lRank;
            m_PlayerPos.color = lRowFgColor;
        }

        // Work out what UI needs to be displayed depending on whether it's our runs or another users runs displayed in the tile
        if (lIsMe)
        {
            m_CollectButton.gameObject.SetActive(false);
            m_RunsPanel.gameObject.SetActive(false);
            m_Poke.gameObject.SetActive(false);
        }
        else
        {
            // See when the last time (if ever) a poke was performed on this user 
            long lastPokeTimeStamp = 0;
            SingletonMonoBehaviour<User>.Instance.GetSetting(
                string.Format("LastPoke-{0}", lData.Identifier), out lastPokeTimeStamp);

            // The stored stamp is milliseconds since the Unix epoch, so 86,400,000 lands one day
            // after it. A stamp of 0 is the epoch itself and always passes the one-day check.
            DateTime lLastPokedTime = new DateTime(new DateTime(1970, 1, 1).Ticks + lastPokeTimeStamp * TimeSpan.TicksPerMillisecond, DateTimeKind.Utc);            

            // If it has been a day since the last poke or no poke has been performed create and add it to the tile UI
            if ((FuzzNetTime.UtcNow - lLastPokedTime > TimeSpan.FromDays(1)) && (lOnPoke != null))
            {
                // Enable the 'poke' option. This means the user has not been poked in the last 24 hours
                m_Poke.gameObject.SetActive(true);
                this.m_Poke.onClick.Add(lOnPoke);
            }
            else
            {
                // A poke has already been performed on this user in the last 24 hours and shouldn't be sent until the 24 hours is up
                this.m_Poke.gameObject.SetActive(false);
            }
        }
                
        m_BackgroundSprite.color = lRowColour;
        this.gameObject.SetActive(true);  

        // First check that a profile picture image has actually been passed in. If not, it must be downloaded from the ImageURL and then set (see else stmt). 
        if (lData.Image != null)
        {
            this.m_ProfilePicture.mainTexture = lData.Image;
        }         
        else
        {
            lCoroutineOwner.StartCoroutine(LoadSocialNetworkProfilePictureAsync(lData.ImageUrl, this.m_ProfilePicture, lData.DisplayName));
        }        

        // Update the name of the collect button so that the BadgeComponent can differentiate so that a badge is only shown when it can apply to this user
        m_CollectButton.name = string.Format("Collect_{0}", lData.Identifier);
        // The badge identifier must match the per-user button name so a badge only applies to this
        // user's collect button.
        m_CollectButton.GetComponent<BadgeComponent>().BadgeIdentifier = m_CollectButton.name;

        // On the player's own row, collect and the runs panel stay hidden as set above.
        if (!lIsMe)
		{		
		    // Work out whether you can collect the run count card or not
		    if (lRuns >= 50)
		    {                
		        m_CollectButton.gameObject.SetActive(true);
		        m_RunsPanel.gameObject.SetActive(false);
		        m_CollectButton.onClick.Add(lOnCollect);                
		    }
		    else
		    {
		        m_CollectButton.gameObject.SetActive(false);
		        m_RunsPanel.gameObject.SetActive(true);
		        // Fraction of the target, e.g. 20 runs gives 0.4.
		        m_Progress.value = ((float)lRuns) / 50f;
		    }		    
		}
    }    

    public void RefreshUI(int lRuns)
    {
        // Always shows the progress panel in place of the collect button, whatever lRuns is.
        m_CollectButton.gameObject.SetActive(false);
        m_RunsPanel.gameObject.SetActive(true);
        
        if (m_RunCountLabel != null)
        {
            m_RunCountLabel.text = string.Format(LocalisationManager.Instance.GetLocalisation("Runs"), lRuns, 50);
        }
        m_Progress.SetValue(((float)lRuns) / 50f, 0f);    
        
    }   
}
