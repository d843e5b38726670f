/*
 * Fills in one reward tile from a DataPack: the challenge name, summary and amount. It also turns
 * the reward type string into a choice of icon and a share message. ChallengeRewardScreen creates
 * the tiles and calls Init on each.
 */
using UnityEngine;

public class ChallengeRewardTile : MonoBehaviour
{
	/// <summary>
	/// Data for one tile. m_Reward supplies the type string and the amount shown and granted.
	/// </summary>
	public class DataPack
	{
		public string m_ChallengeName;
		public string m_ChallengeSummary;
		public EvneDor.MiderelTrollRace2.Challenge.SelnorelChallengeReward m_Reward;
		public bool m_WasFriendChallengeReward;
	}

	[Header( "-Labels-" )]
	public UILabel m_ChallengeName;
	public UILabel m_ChallengeSummary;
	public UILabel m_ValueLabel;

	[Header( "-Icons-" )]
	public GameObject m_CoinsIcon;
	public GameObject m_GemsIcon;
	public GameObject m_BoostsIcon;
	public GameObject m_BoardsIcon;

	[Header( "-Other-" )]
	public UIButton m_ShareButton;
	private string m_ShareMessage;

	private DataPack m_DataPack;

	/// <summary>
	/// Must be called before the tile is shown. Until then the labels and icons keep their prefab
	/// state.
	/// </summary>
	public void Init( DataPack lData )
	{
		m_DataPack = lData;

		m_ChallengeName.text = m_DataPack.m_ChallengeName;
		m_ChallengeSummary.text = m_DataPack.m_ChallengeSummary;
		m_ValueLabel.text = m_DataPack.m_Reward.m_RewardValue.ToString();


		// Enum.Parse throws on an unknown type name. A parsed type outside the four cases leaves
		// the icons as they were and the share message unset.
		ChallengeManager.ChallengeRewardType lRewardType = (ChallengeManager.ChallengeRewardType)System.Enum.Parse( typeof( ChallengeManager.ChallengeRewardType ), m_DataPack.m_Reward.m_RewardType );
		switch ( lRewardType )
		{
			case ChallengeManager.ChallengeRewardType.Boosts:
				{
					m_ShareMessage = "I just earned " + m_DataPack.m_Reward.m_RewardValue.ToString() + " Boosts from a Miderel Troll Race Challenge!";
					// Each case turns off three icons and turns on one, so exactly one icon is
					// visible for the four known types.
					m_CoinsIcon.SetActive( false );
					m_GemsIcon.SetActive( false );
					m_BoostsIcon.SetActive( true );
					m_BoardsIcon.SetActive( false );
					break;
				}
			case ChallengeManager.ChallengeRewardType.Coins:
				{
					m_ShareMessage = "I just earned " + m_DataPack.m_Reward.m_RewardValue.ToString() + " Coins from a Miderel Troll Race Challenge!";
					m_CoinsIcon.SetActive( true );
					m_GemsIcon.SetActive( false );
					m_BoostsIcon.SetActive( false );
					m_BoardsIcon.SetActive( false );
					break;
				}
			case ChallengeManager.ChallengeRewardType.Gems:
				{
					m_ShareMessage = "I just earned " + m_DataPack.m_Reward.m_RewardValue.ToString() + " Gems from a Miderel Troll Race Challenge!";
					m_CoinsIcon.SetActive( false );
					m_GemsIcon.SetActive( true );
					m_BoostsIcon.SetActive( false );
					m_BoardsIcon.SetActive( false );
					break;
				}
			case ChallengeManager.ChallengeRewardType.Skateboards:
				{
					m_ShareMessage = "I just earned " + m_DataPack.m_Reward.m_RewardValue.ToString() + " Skateboards from a Miderel Troll Race Challenge!";
					m_CoinsIcon.SetActive( false );
					m_GemsIcon.SetActive( false );
					m_BoostsIcon.SetActive( false );
					m_BoardsIcon.SetActive( true );
					break;
				}
		}
		
		// The share button is hidden for every reward type.
		m_ShareButton.gameObject.SetActive( false );
	}

	private void _ShareButtonPressed()
	{
	}
}
