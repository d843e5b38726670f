/*
 * Fills in one day tile. A focused tile shows m_DayLabel at 1.25 times scale, and other tiles show
 * the white label at normal scale. It also sets the quantity, background colour and tick, then
 * resets the sparkle effect and turns it on or off.
 */
using UnityEngine;

public class DailyChallengeTile : MonoBehaviour
{
	[SerializeField]
	private UILabel m_DayLabel;
	[SerializeField]
	private UILabel m_DayLabelWhite;
	[SerializeField]
	private UILabel m_QuantityLabel;
	[SerializeField]
	private UISprite m_BackgroundSprite;
	[SerializeField]
	private GameObject m_Tick;
	[SerializeField]
	private RazzleDazzle m_RazelDazzel;
	
	public void Init(string lDayLabel, bool lFocus, int lQuantity, Color lColour, bool lTicked, bool lSparkle)
	{
		if (lFocus)
		{
			m_DayLabelWhite.gameObject.SetActive(false);
			m_DayLabel.gameObject.SetActive(true);
			m_DayLabel.text = lDayLabel;
		}
		else
		{
			m_DayLabel.gameObject.SetActive(false);
			m_DayLabelWhite.gameObject.SetActive(true);
			m_DayLabelWhite.text = lDayLabel;
		}
		m_QuantityLabel.text = lQuantity.ToString();
		m_BackgroundSprite.color = lColour;
		m_Tick.SetActive(lTicked);
		transform.localScale = Vector3.one * (lFocus ? 1.25f : 1f);
		// Without an assigned effect it searches the children, and a tile with no effect found
		// skips the sparkle step.
		if (m_RazelDazzel == null)
		{
			m_RazelDazzel = this.GetComponentInChildren<RazzleDazzle>();
		}
		if (m_RazelDazzel != null)
		{
			m_RazelDazzel.ResetRazzleDazzle();
			m_RazelDazzel.enabled = lSparkle;
			m_RazelDazzel.SetActive(lSparkle);
		}
	}
}
