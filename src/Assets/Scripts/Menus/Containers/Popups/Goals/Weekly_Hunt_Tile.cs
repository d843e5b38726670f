/*
 * Fills one week tile of a weekly hunt goal list in one of three states: past, current or future.
 * Each public Init method first calls _InitCommon for the panel colour, week label and prize, then
 * sets the fade overlay, the progress bar fill and colour, and which of the two progress labels
 * shows. Every call sets all of these again, so the same tile can be reinitialised in a different
 * state. Only the current state highlights the panel and shows the time label, which callers reach
 * through TimeLabel.
 */
using System;
using UnityEngine;

public class WeeklyHuntTile : MonoBehaviour
{
	[Header("-= General =-")]
	[SerializeField]
	private UILabel m_WeekLabelInactive;
	[SerializeField]
	private UILabel m_WeekLabelActive;
	[SerializeField]
	private UILabel m_TimeRemainingLabel;
	[SerializeField]
	private UISprite m_FadeSprite;

	[Header("-= Panel =-")]
	[SerializeField]
	private Color m_NormalColour;
	[SerializeField]
	private Color m_HighlightColour;
	[SerializeField]
	private UISprite m_PanelColour;

	[Header("-= Prize =-")]
	[SerializeField]
	private UISprite m_PrizeSprite;
	[SerializeField]
	private UILabel m_PrizeLabel;

	[Header("-= Progress =-")]
	[SerializeField]
	private ClippedProgressBar m_ProgressBar;
	[SerializeField]
    private UISprite m_ProgressBarColour;
	[SerializeField]
	private UILabel m_PrimaryProgressLabel;
	[SerializeField]
	private UILabel m_SecondaryProgressLabel;
	[SerializeField]
    private Color m_CompleteProgColour;
	[SerializeField]
    private Color m_ActiveProgColour;
	[SerializeField]
    private Color m_FailedProgColour;
	
	public UILabel TimeLabel
	{
		get
		{
			return m_TimeRemainingLabel;
		}
	}

	/// <summary>
	/// Past weeks show a full bar; lComplete only chooses the complete or failed colour and whether
	/// the secondary label reads the localised Complete text or stays empty.
	/// </summary>
	public void InitAsPast(int lWeek, bool lComplete, string lPrizeSprite, int lPrizeCount)
	{
		_InitCommon(lWeek, false, lPrizeSprite, lPrizeCount);

		m_FadeSprite.gameObject.SetActive(false);

		//-= Progress Bar =-
		m_ProgressBar.value = 1.0f;
		m_PrimaryProgressLabel.gameObject.SetActive(false);
		m_SecondaryProgressLabel.gameObject.SetActive(true);
		if(lComplete)
		{
			m_ProgressBarColour.color = m_CompleteProgColour;
			m_SecondaryProgressLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Complete);
		}
		else
		{
			m_ProgressBarColour.color = m_FailedProgColour;
			m_SecondaryProgressLabel.text = "";
		}
	}

	public void InitAsCurrent(int lWeek, int lCurrent, int lTarget, string lPrizeSprite, int lPrizeCount)
	{
		_InitCommon(lWeek, true, lPrizeSprite, lPrizeCount);

		m_FadeSprite.gameObject.SetActive(false);

		//-= Progress Bar =-
		float progPercent = (float)lCurrent/(float)lTarget;
		// Example: 12 of 10 gives 1.2, which counts as complete and is passed to SetValue
		// unchanged. A zero lTarget with a positive lCurrent gives infinity and also lands here,
		// while 0 of 0 gives NaN and falls to the else branch.
		if(progPercent >= 1.0f)
		{
			m_ProgressBar.SetValue(progPercent, 0.0f);
			m_ProgressBarColour.color = m_CompleteProgColour;

			m_PrimaryProgressLabel.gameObject.SetActive(false);
			m_SecondaryProgressLabel.gameObject.SetActive(true);
			m_SecondaryProgressLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Complete);
		}
		else
		{
			// Setting 0 first, with 0.0 as the second argument, makes the 1.5 call start from an
			// empty bar whatever the tile showed before.
			m_ProgressBar.SetValue(0.0f,0.0f);
			m_ProgressBar.SetValue(progPercent, 1.5f);
			m_ProgressBarColour.color = m_ActiveProgColour;

			m_PrimaryProgressLabel.gameObject.SetActive(true);
			m_SecondaryProgressLabel.gameObject.SetActive(false);
			// E.g. 3 of 10 shows "3 / 10".
			m_PrimaryProgressLabel.text = string.Format("{0} / {1}", lCurrent.ToString(), lTarget.ToString());
		}
	}

	public void InitAsFuture(int lWeek, int lTarget, string lPrizeSprite, int lPrizeCount)
	{
		_InitCommon(lWeek, false, lPrizeSprite, lPrizeCount);

		m_FadeSprite.gameObject.SetActive(true);

		//-= Progress Bar =-
		m_ProgressBar.value = 0.0f;
		m_PrimaryProgressLabel.gameObject.SetActive(false);
		m_SecondaryProgressLabel.gameObject.SetActive(true);
		// The localised text is itself the format string, with the target filling {0}.
		m_SecondaryProgressLabel.text = string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.WeeklyHuntCollect), lTarget.ToString());
	}
	
	private void _InitCommon(int lWeek, bool lActiveWeek, string lPrizeSprite, int lPrizeCount)
	{
		//-= General =-
		if(lActiveWeek)
		{
			//-= Parent Sprite =-
			m_PanelColour.color = m_HighlightColour;

			//-= Labels =-
			m_TimeRemainingLabel.gameObject.SetActive(true);
			m_WeekLabelInactive.gameObject.SetActive(false);
			m_WeekLabelActive.gameObject.SetActive(true);
			// Week 3 looks up the key Week_3.
			m_WeekLabelActive.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(string.Format("Week_{0}",lWeek.ToString()));
		}
		else
		{
			//-= Parent Sprite =-
			m_PanelColour.color = m_NormalColour;

			//-= Labels =-
			m_TimeRemainingLabel.gameObject.SetActive(false);
			m_WeekLabelInactive.gameObject.SetActive(true);
			m_WeekLabelActive.gameObject.SetActive(false);
			m_WeekLabelInactive.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(string.Format("Week_{0}",lWeek.ToString()));
		}
		
		//-= Prize =-
		SingletonMonoBehaviour<UI>.Instance.SetSprite(m_PrizeSprite, lPrizeSprite);
		m_PrizeLabel.text = string.Format("x{0}",lPrizeCount.ToString());
	}
}
