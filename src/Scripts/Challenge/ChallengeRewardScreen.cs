/*
 * Shows the rewards earned from completed challenges and grants them. DisplayRewards stores the
 * reward list on the screen component and shows a counted message, and its callback opens the
 * "Reward" panel and runs _DisplayRewards. That method builds one tile per reward, adds up
 * per-type totals for the summary labels, grants each reward through ChallengeManager and then
 * empties the list. The claim button hides the panel again, and disabling the screen destroys the
 * tiles.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChallengeRewardScreen : SingletonMonoBehaviour<ChallengeRewardScreen>
{
	[Header("-General References-")]
	public UIGrid m_RewardsGrid;
	public GameObject m_RewardTileTemplate;
	public UIButton m_ClaimButton;

	private int m_CoinTotal = 0;
	private int m_GemTotal = 0;
	private int m_BoardTotal = 0;
	private int m_BoostTotal = 0;

	/// <summary>
	/// Pending rewards. DisplayRewards sets this to the caller's list, so the Clear at the end of
	/// _DisplayRewards empties that same list object.
	/// </summary>
	private List<ChallengeRewardTile.DataPack> m_Rewards;

	/// <summary>
	/// Destroys the reward tiles whenever the screen is disabled, so a closed panel keeps no
	/// leftover tiles.
	/// </summary>
	private void OnDisable()
	{
		if( m_RewardsGrid != null )
		{
			Generic.DestroyChildren( m_RewardsGrid.gameObject );
		}
	}

	/// <summary>
	/// When the singleton is not registered yet, the list goes onto the component of the "Reward"
	/// panel found through UI. The message uses the single or multiple key, with "#" replaced by
	/// the count; three rewards give the multiple text with "3". Pressing the message calls
	/// RewardsNotificationCallback.
	/// </summary>
	public static void DisplayRewards( List<ChallengeRewardTile.DataPack> lRewards )
	{
		if( SingletonMonoBehaviour<ChallengeRewardScreen>.Instance == null )
		{
			UIPanel panel = SingletonMonoBehaviour<UI>.Instance.GetPanel( "Reward" );
			panel.GetComponent<ChallengeRewardScreen>().m_Rewards = lRewards;
		}
		else
		{
			SingletonMonoBehaviour<ChallengeRewardScreen>.Instance.m_Rewards = lRewards;
		}

		string lLocalisationKey = lRewards.Count == 1 ? LocalisationEnum.Challenge_GoalsUnlocked_Single.ToString() : LocalisationEnum.Challenge_GoalsUnlocked_Multiple.ToString();
		string lMessage = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation( lLocalisationKey ).Replace( "#", lRewards.Count.ToString() );
		UISingletonScreen<Message>.Instance.DisplaySimpleMessage( SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation( LocalisationEnum.GoalRewards.ToString() ), lMessage, RewardsNotificationCallback, null );
	}

	/// <summary>
	/// DisplayPanel runs before the tiles are built. It returns the panel used as a fallback when
	/// the singleton instance is still null.
	/// </summary>
	public static void RewardsNotificationCallback()
	{
		UIPanel rewardPanel = SingletonMonoBehaviour<UI>.Instance.DisplayPanel( "Reward", true );
		if( SingletonMonoBehaviour<ChallengeRewardScreen>.Instance == null )
		{
			rewardPanel.GetComponent<ChallengeRewardScreen>()._DisplayRewards();
		}
		else
		{
			SingletonMonoBehaviour<ChallengeRewardScreen>.Instance._DisplayRewards();
		}
	}

	/// <summary>
	/// Rewards are granted here, as each tile is built, and not when the claim button is pressed.
	/// </summary>
	public void _DisplayRewards()
	{
		m_CoinTotal = 0;
		m_GemTotal = 0;
		m_BoardTotal = 0;
		m_BoostTotal = 0;

		Generic.DestroyChildren( m_RewardsGrid.gameObject );
		for( int iii = 0; iii < m_Rewards.Count; ++iii )
		{
			GameObject newTile = GameObject.Instantiate( m_RewardTileTemplate );
			newTile.name = string.Format( "RewardTile_{0}", iii );
			Generic.ObjectAttach( newTile.transform, m_RewardsGrid.transform );

			// Enum.Parse turns the reward type string into the enum and throws if the name does
			// not match. A type outside the four cases below adds to no total but is still
			// collected.
			ChallengeManager.ChallengeRewardType lRewardType = (ChallengeManager.ChallengeRewardType)System.Enum.Parse( typeof( ChallengeManager.ChallengeRewardType ), m_Rewards[iii].m_Reward.m_RewardType );
			switch ( lRewardType )
			{
				case ChallengeManager.ChallengeRewardType.Boosts:
					{
						m_BoostTotal += m_Rewards[iii].m_Reward.m_RewardValue;
						break;
					}
				case ChallengeManager.ChallengeRewardType.Coins:
					{
						m_CoinTotal += m_Rewards[iii].m_Reward.m_RewardValue;
						break;
					}
				case ChallengeManager.ChallengeRewardType.Gems:
					{
						m_GemTotal += m_Rewards[iii].m_Reward.m_RewardValue;
						break;
					}
				case ChallengeManager.ChallengeRewardType.Skateboards:
					{
						m_BoardTotal += m_Rewards[iii].m_Reward.m_RewardValue;
						break;
					}
			}

			SingletonMonoBehaviour<ChallengeManager>.Instance.CollectReward( m_Rewards[ iii ].m_Reward );

			newTile.GetComponent<ChallengeRewardTile>().Init(m_Rewards[iii]);
		}
		// The grid is repositioned and the parent UIScrollView is reset to its start, so the
		// parent object must have a UIScrollView.
		m_RewardsGrid.repositionNow = true;
		m_RewardsGrid.transform.parent.GetComponent<UIScrollView>().ResetPosition();

		SingletonMonoBehaviour<UI>.Instance.GetLabel( "ManagedLabel RewardTotal Coins" ).text = m_CoinTotal.ToString();
		SingletonMonoBehaviour<UI>.Instance.GetLabel( "ManagedLabel RewardTotal Gems" ).text = m_GemTotal.ToString();
		SingletonMonoBehaviour<UI>.Instance.GetLabel( "ManagedLabel RewardTotal Boards" ).text = m_BoardTotal.ToString();
		SingletonMonoBehaviour<UI>.Instance.GetLabel( "ManagedLabel RewardTotal Boosts" ).text = m_BoostTotal.ToString();

		// Assigning a new list replaces earlier handlers, so showing the screen again does not
		// stack claim callbacks.
		m_ClaimButton.onClick = new List<EventDelegate>() { new EventDelegate( _ClaimButtonPressed ) };

		// Clear data so we don't get duplicates if the player has done 2 or more challenges and hasn't recieved the reward screen so far
		m_Rewards.Clear();
	}

	private void _ClaimButtonPressed()
	{
		SingletonMonoBehaviour<ChallengeManager>.Instance.AttemptFriendChallenge( null );

		SingletonMonoBehaviour<UI>.Instance.DisplayPanel( "Reward", false );
	}
}
