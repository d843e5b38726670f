/*
 * Runs the daily-challenge end screen as a small state machine over Intro, Collect, Miderel and
 * Complete. Showing it resets the popups, and on the next frame the word display animates the
 * current word and its progress, then calls back when done. If today's word is finished and has
 * not been rewarded, a collect popup offers coins, which a rewarded video can double, or a mystery
 * box; collecting applies the reward. Either way the screen then checks whether the bonus
 * character should be revealed, which happens once, and Next leaves the screen only from the
 * Miderel or Complete states.
 */
using System;
using System.Collections;
using UnityEngine;

public class DailyChallengeEndScreen : EndFlowPage<DailyChallengeEndScreen>
{
	protected override string m_ScreenName
	{
		get
		{
			return "DailyEndInner";
		}
	}

	private void Update()
	{
		// Refreshes the countdown every frame while the screen is active; the label is optional.
		if (base.IsScreenActive && this.m_TimeToTomorrow != null)
		{
			this.m_TimeToTomorrow.text = SingletonMonoBehaviour<LetterPickupManager>.Instance.GetTimeStringWithoutPrefix();
		}
	}

	public override void ShowMenu()
	{
		base.ShowMenu();
		// Reset on each show because Next reads m_State and Collect reads m_DidDouble.
		this.m_State = DailyChallengeEndScreen.State.Intro;
		this.m_CompletePopup.SetActive(false);
		this.m_ProgressGroup.SetActive(true);
		this.m_MiderelUnlockedGroup.SetActive(false);
		this.m_DidDouble = false;
	}

	public override void ShowMenu_InvokeNextFrame()
	{
		base.ShowMenu_InvokeNextFrame();
		if (this.m_WordDisplay != null)
		{
			// _WordShowComplete is what moves the flow past Intro once the word animation ends.
			this.m_WordDisplay.SetWord(SingletonMonoBehaviour<LetterPickupManager>.Instance.CurrentWord, SingletonMonoBehaviour<LetterPickupManager>.Instance.Progress, 0.5f, new Action(this._WordShowComplete));
		}
	}

	public override void HideMenu()
	{
		base.HideMenu();
		// Restores the default grouping so the next show does not start in the character-unlocked
		// view.
		this.m_ProgressGroup.SetActive(true);
		this.m_MiderelUnlockedGroup.SetActive(false);
	}

	public override bool NeedToShow()
	{
		// Shown when a letter was picked up this run, or when today's word is finished but its
		// reward has not been given, and only while there is a current word.
		return (SingletonMonoBehaviour<LetterPickupManager>.Instance.CollectedLetterThisRun || (SingletonMonoBehaviour<LetterPickupManager>.Instance.TodayComplete && !SingletonMonoBehaviour<LetterPickupManager>.Instance.HasRewardBeenGiven)) && !string.IsNullOrEmpty(SingletonMonoBehaviour<LetterPickupManager>.Instance.CurrentWord);
	}

	private void _WordShowComplete()
	{
		// A finished day with no reward given yet opens the reward popup; every other case goes
		// straight to the character check.
		if (SingletonMonoBehaviour<LetterPickupManager>.Instance.TodayComplete && !SingletonMonoBehaviour<LetterPickupManager>.Instance.HasRewardBeenGiven)
		{
			int rewardValue = SingletonMonoBehaviour<LetterPickupManager>.Instance.GetRewardValue();
			// A reward value of -1 selects the mystery-box layout, which has no double option; any
			// other value is shown as a coin count.
			if (rewardValue == -1)
			{
				this.m_Coin.SetActive(false);
				this.m_MysteryBox.SetActive(true);
				this.m_DoubleButton.SetActive(false);
				this.m_CollectButton.SetActive(true);
				this.m_PopupGrid.Reposition();
			}
			else
			{
				this.m_CoinCounter.ShowValue(rewardValue);
				this.m_Coin.SetActive(true);
				this.m_MysteryBox.SetActive(false);
				// Doubling is offered only when the double-video ad sector is available.
				this.m_DoubleButton.SetActive(SingletonMonoBehaviour<MiderelAdverts>.Instance.IsAdSectorAvailable(MiderelAdverts.AdSector.DOUBLE_VIDEO));
				this.m_CollectButton.SetActive(true);
				this.m_PopupGrid.Reposition();
			}
			// _TriggerCollectWindow sets the buttons and icons again from the dailyRewards entry
			// before it opens the popup, so its settings are the ones the player finally sees.
			base.StartCoroutine(this._TriggerCollectWindow());
			return;
		}
		this.TriggerMiderelUnlocked();
	}

	private IEnumerator _TriggerCollectWindow()
	{
		// Setting Collect first makes Next ignore taps while the popup is pending.
		this.m_State = DailyChallengeEndScreen.State.Collect;
		if (this.m_CompleteAudio != null)
		{
			this.m_CompleteAudio.Play();
			// With an audio source, the popup opens one second after the sound starts; without
			// one, it opens a frame later.
			yield return new WaitForSeconds(1f);
		}
		else
		{
			yield return null;
		}
		if (SingletonMonoBehaviour<GameController>.Instance.dailyRewards[SingletonMonoBehaviour<LetterPickupManager>.Instance.DailyChallengeIndexSafe].rewardType == GameController.DailyBonusRewards.ERewardType.kRewardCoins)
		{
			this.m_DoubleButton.SetActive(SingletonMonoBehaviour<MiderelAdverts>.Instance.IsAdSectorAvailable(MiderelAdverts.AdSector.DOUBLE_VIDEO));
			this.m_CollectButton.SetActive(true);
			this.m_Coin.SetActive(true);
			this.m_MysteryBox.SetActive(false);
			// m_RewardCount is stored only on the coin path; _VideoCallback counts up from it to
			// double, for example from 100 to 200.
			this.m_RewardCount = SingletonMonoBehaviour<GameController>.Instance.dailyRewards[SingletonMonoBehaviour<LetterPickupManager>.Instance.DailyChallengeIndexSafe].quantity;
			this.m_CoinCounter.ShowValue(this.m_RewardCount);
			this.m_PopupGrid.Reposition();
		}
		else
		{
			this.m_DoubleButton.SetActive(false);
			this.m_CollectButton.SetActive(true);
			this.m_Coin.SetActive(false);
			this.m_MysteryBox.SetActive(true);
			this.m_PopupGrid.Reposition();
		}
		this.m_CompletePopup.SetActive(true);
		yield break;
	}

	public void Collect()
	{
		this.m_CollectAudio.Play();
		// m_DidDouble tells the manager whether the doubled amount was earned.
		SingletonMonoBehaviour<LetterPickupManager>.Instance.ApplyDailyReward(this.m_DidDouble);
		this.m_CompletePopup.SetActive(false);
		this.m_State = DailyChallengeEndScreen.State.Complete;
		this.TriggerMiderelUnlocked();
	}

	private void TriggerMiderelUnlocked()
	{
		bool flag = false;
		// A saved user flag makes the reveal happen once; the flag is written before the reveal is
		// shown.
		SingletonMonoBehaviour<User>.Instance.GetSetting("UnlockedCharacter_EndFlow_Miderel", out flag);
		if (SingletonMonoBehaviour<CharacterManager>.Instance.IsBonusCharacterUnlocked() && !flag)
		{
			if (this.m_UnlockedTitle != null)
			{
				this.m_UnlockedTitle.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.DailyChallenge_MiderelComplete);
			}
			SingletonMonoBehaviour<User>.Instance.SetSetting("UnlockedCharacter_EndFlow_Miderel", true);
			this.m_ProgressGroup.SetActive(false);
			this.m_MiderelUnlockedGroup.SetActive(true);
			this.m_State = DailyChallengeEndScreen.State.Miderel;
			this.DisplayCharacter(true);
			return;
		}
		// With nothing to reveal, the screen is ready for Next to leave.
		this.m_State = DailyChallengeEndScreen.State.Complete;
	}

	private void DisplayCharacter(bool lShow)
	{
		if (lShow)
		{
			this.m_CharHandler.SetupCharacterForPopup(this.m_DisplayData, eAvatar.Miderel, "", "", "");
			return;
		}
		this.m_CharHandler.ResetCharacter();
	}

	public void Double()
	{
		// The outcome of the advert arrives in _VideoCallback.
		SingletonMonoBehaviour<MiderelAdverts>.Instance.DisplayAdvert(MiderelAdverts.AdSector.DOUBLE_VIDEO, new Action<BrivaRo.Adverts.AdvertDisplayResult>(this._VideoCallback));
	}

	private void _VideoCallback(BrivaRo.Adverts.AdvertDisplayResult lResult)
	{
		// The reward is granted when the advert succeeds, or for any other result when
		// CheckForRewardFailsafe returns true.
		if (lResult == BrivaRo.Adverts.AdvertDisplayResult.AdvertDisplayResultSuccess || SingletonMonoBehaviour<MiderelAdverts>.Instance.CheckForRewardFailsafe())
		{
			this.m_DidDouble = true;
			this.m_DoubleButton.SetActive(false);
			this.m_PopupGrid.Reposition();
			// The double button is hidden so the reward cannot be doubled twice, and the coin
			// display counts up from the base reward to twice that amount.
			this.m_CoinCounter.CountUp(this.m_RewardCount, this.m_RewardCount * 2, 1f, null, 50);
		}
	}

	public override void Next()
	{
		switch (this.m_State)
		{
		// In Intro a tap finishes the word animation, whose completion callback then moves the
		// state on; during Collect taps do nothing, so the popup's own buttons must be used.
		case DailyChallengeEndScreen.State.Intro:
			this.m_WordDisplay.ForceAnimationEnd();
			return;
		case DailyChallengeEndScreen.State.Collect:
			return;
		case DailyChallengeEndScreen.State.Miderel:
			break;
		case DailyChallengeEndScreen.State.Complete:
			break;
		default:
			return;
		}
		// The popup character is reset before leaving so it is not still set up at the next show.
		this.DisplayCharacter(false);
		base.Next();
	}

	[Header("-= General =-")]
	[SerializeField]
	private DailyChallengePage m_ChallengeScreen;

	[SerializeField]
	private GameObject m_CompletePopup;

	[SerializeField]
	private DailyWordDisplay m_WordDisplay;

	[SerializeField]
	private UILabel m_TimeToTomorrow;

	[SerializeField]
	private AudioSource m_CompleteAudio;

	[Header("-= Popup Specific =-")]
	[SerializeField]
	private BlurCounter m_CoinCounter;

	[SerializeField]
	private UIGrid m_PopupGrid;

	[SerializeField]
	private GameObject m_DoubleButton;

	[SerializeField]
	private GameObject m_CollectButton;

	[SerializeField]
	private GameObject m_MysteryBox;

	[SerializeField]
	private GameObject m_Coin;

	[SerializeField]
	private AudioSource m_CollectAudio;

	[Header("-= Miderel Unlocked Related =-")]
	[SerializeField]
	private GameObject m_ProgressGroup;

	[SerializeField]
	private GameObject m_MiderelUnlockedGroup;

	[SerializeField]
	private CharacterManager.WindowDisplayData m_DisplayData;

	[SerializeField]
	private UILabel m_UnlockedTitle;

	/// <summary>
	/// Created along with the object rather than assigned in the Inspector.
	/// </summary>
	private PopupCharacterHandler m_CharHandler = new PopupCharacterHandler();

	/// <summary>
	/// Starts as Intro, the enum's default, and ShowMenu sets it to Intro again on every show.
	/// </summary>
	private DailyChallengeEndScreen.State m_State;

	private int m_RewardCount;

	private bool m_DidDouble;

	private enum State
	{
		Intro,
		Collect,
		Miderel,
		Complete
	}
}
