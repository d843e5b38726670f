/*
 * Shows the end-of-run screen for a weekly hunt and holds the player on it until every child
 * ClippedProgressBar stops animating, then offers a prize to collect. ShowMenu blocks progress,
 * and on the next frame ShowMenu_InvokeNextFrame gathers the bars and starts a coroutine that
 * polls them each frame. Once the bars stop, the coroutine opens the weekly or the overall prize
 * layout and allows progress again. Collect awards the prize for whichever layout is active and
 * can chain from the weekly prize to the overall one. Next either skips the bar animations or
 * passes control to the base page.
 */
using System.Collections;
using UnityEngine;

public class CelebrityScoopEndFlow : EndFlowPage<CelebrityScoopEndFlow>
{
	protected override string m_ScreenName
	{
		get
		{
			return "InnerScoopEndFlow";
		}
	}

	public override void ShowMenu()
	{
		base.ShowMenu();
		// Cleared here so a tap before the bar coroutine finishes cannot leave the page; the
		// coroutine or the grand-prize branch of Collect sets it back to true.
		this.m_AbleToProceed = false;
	}

	public override void ShowMenu_InvokeNextFrame()
	{
		base.ShowMenu_InvokeNextFrame();
		// The bars are cached here; Next fetches them itself only if this has not run yet.
		this.m_ProgBars = base.GetComponentsInChildren<ClippedProgressBar>();
		base.StartCoroutine(this._WaitForBarAnimations());
	}

	public override bool NeedToShow()
	{
		// Shown only when an upsell reward can be offered and there is a pending weekly or overall
		// prize, or the UI token count is above zero.
		return SingletonMonoBehaviour<WeeklyHuntManager>.Instance.CanUpsellReward() && (SingletonMonoBehaviour<WeeklyHuntManager>.Instance.WaitingToAwardPrize || SingletonMonoBehaviour<WeeklyHuntManager>.Instance.WaitingToAwardOverallPrize || (int)SingletonMonoBehaviour<UI>.Instance.m_Tokens > 0);
	}

	private IEnumerator _WaitForBarAnimations()
	{
		bool animating = true;
		// Polls once per frame: the inner loop stops at the first bar still animating, and the
		// outer loop exits only after a pass in which no bar was animating.
		while (animating)
		{
			animating = false;
			int i = 0;
			while (i < this.m_ProgBars.Length)
			{
				if (this.m_ProgBars[i].IsAnimating)
				{
					animating = true;
					break;
				}
				i++;
			}
			yield return null;
		}
		// The weekly prize comes first; if neither prize is pending, no popup opens, but the page
		// still becomes able to proceed.
		if (SingletonMonoBehaviour<WeeklyHuntManager>.Instance.WaitingToAwardPrize)
		{
			this.DisplayWeeklyPrizeCollect();
		}
		else if (SingletonMonoBehaviour<WeeklyHuntManager>.Instance.WaitingToAwardOverallPrize)
		{
			this.DisplayOverallPrizeCollect();
		}
		this.m_AbleToProceed = true;
		yield break;
	}

	private void DisplayWeeklyPrizeCollect()
	{
		this.m_StandardLayout.SetActive(true);
		this.m_GrandPrizeLayout.SetActive(false);
		int currentWeek = SingletonMonoBehaviour<WeeklyHuntManager>.Instance.GetCurrentWeek();
		this.m_WeeklyPrizeSprite.spriteName = SingletonMonoBehaviour<WeeklyHuntManager>.Instance.GetPrizeImage(currentWeek);
		this.m_WeeklyPrizeLabel.text = string.Format("x{0}", SingletonMonoBehaviour<WeeklyHuntManager>.Instance.GetPrizeQuantity(currentWeek));
		this.m_WeeklyPopup.SetActive(true);
	}

	private void DisplayOverallPrizeCollect()
	{
		this.m_StandardLayout.SetActive(false);
		this.m_GrandPrizeLayout.SetActive(true);
		this.m_WeeklyPopup.SetActive(true);
	}

	public void Collect()
	{
		// The active layout shows which prize the popup is for.
		if (this.m_StandardLayout.activeInHierarchy)
		{
			SingletonMonoBehaviour<WeeklyHuntManager>.Instance.CollectPrize();
			this.m_WeeklyPopup.SetActive(false);
			// After the weekly prize, the overall prize follows at once only when the hunt is
			// complete overall and the reward product has not been bought; otherwise the popup
			// just closes.
			if (!SingletonMonoBehaviour<WeeklyHuntManager>.Instance.IsOverallComplete() || SingletonMonoBehaviour<User>.Instance.CheckPurchase(SingletonMonoBehaviour<WeeklyHuntManager>.Instance.RewardProduct.ItemId))
			{
				return;
			}
			this.DisplayOverallPrizeCollect();
		}
		else if (this.m_GrandPrizeLayout.activeInHierarchy)
		{
			SingletonMonoBehaviour<WeeklyHuntManager>.Instance.EquipReward(SingletonMonoBehaviour<WeeklyHuntManager>.Instance.RewardProduct);
			this.m_WeeklyPopup.SetActive(false);
			this.m_AbleToProceed = true;
			this.Next();
		}
	}

	public override void Next()
	{
		// Next can be reached through the full-screen button before ShowMenu_InvokeNextFrame has
		// cached the bars.
		if (this.m_ProgBars == null)
		{
			this.m_ProgBars = base.GetComponentsInChildren<ClippedProgressBar>();
		}
		bool flag = false;
		for (int i = 0; i < this.m_ProgBars.Length; i++)
		{
			if (this.m_ProgBars[i].IsAnimating)
			{
				flag = true;
				this.m_ProgBars[i].ForceAnimationEnd();
			}
		}
		// A tap during animation finishes every running bar; the page moves on only from a tap
		// made when nothing is animating and proceeding is allowed.
		if (!flag && this.m_AbleToProceed)
		{
			base.Next();
			return;
		}
		Debug.Log("Skipped animation of progress bars");
	}

	[SerializeField]
	private GameObject m_WeeklyPopup;

	[SerializeField]
	private UISprite m_WeeklyPrizeSprite;

	[SerializeField]
	private UILabel m_WeeklyPrizeLabel;

	[SerializeField]
	private GameObject m_GrandPrizeLayout;

	[SerializeField]
	private GameObject m_StandardLayout;

	private ClippedProgressBar[] m_ProgBars;

	private bool m_AbleToProceed;
}
