/*
 * Shows the active mission groups as card groups, along with the mission level progress. OnEnable
 * fills each card group from MissionManager's active groups, subscribes to mission completion and
 * refreshes the level display without effects. When a mission completes, the matching group's top
 * card is replaced by the next queued mission. RefreshLevel compares the manager's score and level
 * with the values it saw last time to decide on point and level-up audio, tweens and particles,
 * and it awards a super mystery box at the maximum multiplier.
 */
using UnityEngine;

/// <summary>
/// manages all Mission cards, which it receives from MissionManager.
/// </summary>
class MissionsPage : MonoBehaviour {
	#region serialized fields
	//----------------------------------
	// Serialized fields
	//----------------------------------
	[Header( "-= Mission Cards =-" )]
	[SerializeField]
	MissionGroupDisplay[]	m_CardGroups;

	[SerializeField]
	bool					m_AllowSkip;

	[Header( "-= Progress Related =-" )]
	[SerializeField]
	UILabel					m_LevelLabel;
	[SerializeField]
	VariableSegmentedProgress m_SegmentProgress;
	[SerializeField]
	GameObject				m_DiceSprite;
	[SerializeField]
	GameObject				m_StarSprite;
	[SerializeField]
	ParticleSystem			m_LevelUpParticles;
	[SerializeField]
	UILabel					m_LevelLabelCurrent;

	[Header("-= Audio =-")]
	[SerializeField]
	AudioClip				m_LevelUpAudio;
	[SerializeField]
	AudioClip				m_PointIncreaseAudio;
	[SerializeField]
	AudioSource				m_Audio;
	#endregion

	#region private fields
	TweenScale				m_LevelTween;
	TweenColor				m_LevelColourTween;
	/// <summary>
	/// -1 marks that no level or score has been recorded yet, so the first refresh cannot count as
	/// a level-up or a point increase.
	/// </summary>
	int                     m_PrevKnownLevel = -1;
	int						m_PrevKnownPoints = -1;
	#endregion

	#region monobehaviour interface
	protected virtual void OnEnable()
	{
		MissionGroup[] lActiveGroups = MissionManager.Instance.GetActiveMissions();
		
		// Card groups are indexed by active group position, so m_CardGroups needs at least as many
		// entries as there are active groups.
		for( int i = 0; i < lActiveGroups.Length; i++ )
		{
			m_CardGroups[i].Init( lActiveGroups[i].Missions, m_AllowSkip );
		}

		m_LevelTween = m_LevelLabel.GetComponent<TweenScale>();
		m_LevelColourTween = m_LevelLabel.GetComponent<TweenColor>();

		// Removing the handler before adding it keeps repeated enables from registering it twice.
		MissionManager.Instance.OnMissionComplete -= OnMissionComplete;
		MissionManager.Instance.OnMissionComplete += OnMissionComplete;
		RefreshLevel( true );
	}

	private void OnDisable()
	{
		MissionManager.Instance.OnMissionComplete -= OnMissionComplete;
		if(m_LevelUpParticles != null)
		{
			m_LevelUpParticles.Stop();
			m_LevelUpParticles.gameObject.SetActive(false);
		}	
	}
	#endregion

	#region private interface

	/// <summary>
	/// when a mission completes, find which group it belongs to, and set
	/// that group's top mission.
	/// 
	/// lCompletedMission = the mission that was completed, but not yet added to QC.
	/// lNewQueuedMission = the next mission to be added to a quest site, null if none.
	/// </summary>
	void OnMissionComplete( Mission lCompletedMission, Mission lNewQueuedMission )
	{
		// Matches by reference against each group's top mission and updates only the first match;
		// if no group shows the mission, nothing changes.
		for( int i = 0; i < m_CardGroups.Length; i++ )
		{
			if( lCompletedMission == m_CardGroups[i].GetTopMission() )
			{
				m_CardGroups[i].PopTop();
				m_CardGroups[i].PushNew( lNewQueuedMission );
				return;
			}
		}
	}

	public void RefreshLevel( bool lNoPrizeInitialization = false )
	{
		if( m_LevelLabelCurrent != null )
        {
			m_LevelLabelCurrent.text = "x" + MissionManager.Instance.CurrentLevel;
		}

		// Example: at level 3 with a max multiplier of 5, the current label reads "x3" and the
		// next label reads "x4"; from level 5 on, the dice is shown and the next label is blank.
		if( MissionManager.Instance.CurrentLevel < MiderelController.Instance.m_maxScoreMultiplier )
		{
			m_DiceSprite.SetActive(false);

			if(m_StarSprite != null)
			{
				m_StarSprite.SetActive(true);
			}
			m_LevelLabel.gameObject.SetActive(true);
			m_LevelLabel.text = "x" + (MissionManager.Instance.CurrentLevel + 1);
		}
		else
		{
			if(m_StarSprite != null)
			{
				m_StarSprite.SetActive(false);
			}
			m_DiceSprite.SetActive(true);
			m_LevelLabel.text = "";
		}

		// OnEnable passes true here, so opening the page records baselines without replaying audio
		// or effects.
		if( !lNoPrizeInitialization )
		{
			if( m_PrevKnownPoints != -1 && MissionManager.Instance.CurrentScore > m_PrevKnownPoints && m_Audio != null )
			{
				m_Audio.clip = m_PointIncreaseAudio;
				m_Audio.Play();
			}
			
			//Point values should never decrease - this occurs at the point of lap completion (note: if these remain equal

			// value threasholds then this does not hit)
			if( (MissionManager.Instance.CurrentLevel > m_PrevKnownLevel ) && m_PrevKnownLevel != -1 || (m_PrevKnownPoints > MissionManager.Instance.CurrentScore) )
			{
				if(m_Audio != null)
				{
					m_Audio.clip = m_LevelUpAudio;
					m_Audio.Play();
				}

                if (m_LevelColourTween != null)
				{
					m_LevelColourTween.ResetToBeginning();
					m_LevelColourTween.PlayForward();
				}

				if(m_LevelTween != null)
				{
					m_LevelTween.ResetToBeginning();
					m_LevelTween.PlayForward();
				}

                if(m_LevelUpParticles != null)
				{
					m_LevelUpParticles.gameObject.SetActive(true);
					m_LevelUpParticles.Play();
				}

				// Reaching the maximum multiplier counts a super box in both box counters; the
				// rewards page opens only while the goals menu is active.
				if (MissionManager.Instance.CurrentLevel >= MiderelController.Instance.m_maxScoreMultiplier)
				{
					MiderelController.Instance.SuperMysteryBoxesCollected++;
					MiderelController.Instance.MysteryBoxesCollected++;
					MysteryBoxRewardsPage.SetType(MysteryBoxManager.EMysteryBoxType.Super);
					
					if (UISingletonScreen<MultiChildMenu<GoalsMenu>>.Instance.IsScreenActive) 
					{
						UISingletonScreen<MysteryBoxRewardsPage>.Instance.ShowMenu();
					}
				}
			}
		}
		// These baselines drive the comparisons on the next refresh; the bar gets one segment per
		// point needed for the current level.
		m_PrevKnownPoints = MissionManager.Instance.CurrentScore;
		m_PrevKnownLevel = MissionManager.Instance.CurrentLevel;
		m_SegmentProgress.SegmentCount = MissionManager.Instance.PointsForCurrentLevel;
		m_SegmentProgress.Value = MissionManager.Instance.CurrentScore;
    }

    /// <summary>
    /// Unlike OnMissionComplete, this only removes the top card and pushes no replacement.
    /// </summary>
    public void PopMissionFromGroup(Mission lMission)
    {
        for (int i = 0; i < m_CardGroups.Length; i++)
        {
            if (m_CardGroups[i].GetTopMission() == lMission)
            {
                m_CardGroups[i].PopTop();
                return;
            }
        }

        Debug.LogError("Unable to pop mission from group, mission did not appear as top mission on any group.");
    }

	#endregion
}
