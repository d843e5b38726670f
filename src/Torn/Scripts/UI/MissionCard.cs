/*
 * Displays one mission as a card: its goal text, a progress label and bar, a row of point balls, a
 * rarity colour and corner, and an optional skip button. Init fills all of this from a Mission and
 * ends with the card transparent and undarkened, so the caller must fade it in with TweenAlpha or
 * SetAlpha. MissionGroupDisplay stacks these cards and moves them with TweenPosition and
 * TweenAlpha. It also sets their draw order with SetDepth and marks the front card with
 * SetCardOnTop.
 */
using System.Collections.Generic;
using UnityEngine;

public class MissionCard : MonoBehaviour
{
    #region Public Variables

    [Header("-= Core Card =-")]
    [SerializeField] private TweenAlpha m_AlphaTween;
    [SerializeField] private TweenPosition m_PositionTween;
    [SerializeField] private UIWidget m_CardBase;
    [SerializeField] private UISprite m_CardColourSprite;
    [SerializeField] private Color m_NormalColour;
    [SerializeField] private Color m_RareColour;

    [Header("-= Other =-")]
    [SerializeField] private UILabel m_GoalLabel;
    [SerializeField] private UILabel m_ProgressLabel;
    [SerializeField] private UISprite m_Sprite;
    [SerializeField] private UIGrid m_BallGrid;
    [SerializeField] private ClippedProgressBar m_ProgressBar;
    [SerializeField] private GameObject m_DepthSafeComplete;
    [SerializeField] private UIButton m_SkipButton;
    [SerializeField] private UISprite m_Darken;

    [Header("-= Corner =-")]
    [SerializeField] private GameObject m_RareCorner;

    #endregion

    #region Private Variables

    private Mission m_Mission;

    #endregion

    #region Public Properties

    public Mission MissionData { get { return m_Mission; } }

    #endregion

    #region Public Functions

    /// <summary>
    /// lShowAsComplete shows the target over itself with a full bar and hides the skip button,
    /// whatever the real counter is.
    /// </summary>
    public void Init(Mission lMissionData, EventDelegate lSkipDelegate, bool lShowAsComplete = false)
    {
        m_Mission = lMissionData;

        m_GoalLabel.text = lMissionData.GetMissionText();

        if (lShowAsComplete)
        {
            m_ProgressLabel.text = string.Format("{0}/{1}", lMissionData.GetScaledTarget(), lMissionData.GetScaledTarget());
            m_ProgressBar.SetValue(1.0f, 0.0f);
        }
        else
        {

            // The counter is floored for display but the bar uses the exact value: counter 3.7
            // with target 10 shows "3/10" and fills 0.37.
            m_ProgressLabel.text = string.Format("{0}/{1}", Mathf.FloorToInt(lMissionData.CurrentCounter), lMissionData.GetScaledTarget());
            m_ProgressBar.SetValue(lMissionData.CurrentCounter / (float)lMissionData.GetScaledTarget(), 0.0f);
        }
        // Extra balls are moved out of the grid onto the card and hidden until the grid has no
        // more children than the mission's points. For example, 5 balls and 3 points moves two
        // out. Balls are never added back, so the count can only shrink.
        while (m_BallGrid.transform.childCount > lMissionData.GetPoints())
        {
            Transform ball = m_BallGrid.transform.GetChild(0);
            Generic.ObjectAttach(ball, transform);
            ball.gameObject.SetActive(false);
        }

        // The grid is repositioned so the remaining balls are laid out again without gaps.
        m_BallGrid.Reposition();

        // The sprite is set only when the UI singleton exists; otherwise the sprite keeps its
        // prefab value.
        if (SingletonMonoBehaviour<UI>.Instance != null)
        {
            SingletonMonoBehaviour<UI>.Instance.SetSprite(m_Sprite, lMissionData.GetSpriteName());
        }

        m_CardColourSprite.color = m_NormalColour;

        if (lMissionData.m_MissionType == Mission.EMissionType.Rare)
        {
            m_CardColourSprite.color = m_RareColour;
            m_RareCorner.SetActive(true);
        }
        else
        {
            m_CardColourSprite.color = m_NormalColour;
            m_RareCorner.SetActive(false);
        }

        if (lShowAsComplete)
        {
            m_SkipButton.gameObject.SetActive(false);
        }
        else
        {
            m_SkipButton.gameObject.SetActive(lSkipDelegate != null);
            // The click list is replaced, not appended to, so a reused card calls only the newest
            // delegate.
            m_SkipButton.onClick = new List<EventDelegate> { lSkipDelegate };
        }
        

        Darken(0.0f);

        // Starts invisible; the caller's alpha tween or SetAlpha makes the card show.
        m_CardBase.alpha = 0.0f;
    }

    /// <summary>
    /// Only the front card keeps its skip button enabled and its progress bar and goal label shown.
    /// </summary>
    public void SetCardOnTop(bool lOnTop)
    {
        m_SkipButton.enabled = lOnTop;
        m_ProgressBar.gameObject.SetActive(lOnTop);
        m_GoalLabel.gameObject.SetActive(lOnTop);
    }

    public Vector3 GetCardPos()
    {
        return m_CardBase.transform.localPosition;
    }

    public void Darken(float lValue)
    {
        m_Darken.alpha = lValue;
    }

    public void TweenPosition(Vector3 lFrom, Vector3 lTo, float lDelay = 0.0f, EventDelegate lOnComplete = null)
    {
        m_PositionTween.from = lFrom;
        m_PositionTween.to = lTo;
        m_PositionTween.delay = lDelay;
        // With no callback, onFinished is cleared so an earlier callback does not fire again.
        m_PositionTween.onFinished = lOnComplete != null ? new List<EventDelegate> { lOnComplete } : null;
        m_PositionTween.ResetToBeginning();
        m_PositionTween.PlayForward();
    }

    public void TweenAlpha(float lFrom, float lTo, float lDelay = 0.0f, EventDelegate lOnComplete = null)
    {
        // A negative lFrom means "start from the current alpha"; MissionGroupDisplay passes -1 to
        // fade from wherever a card already is.
        if (lFrom < 0.0f)
        {
            lFrom = m_CardBase.alpha;
        }

        m_AlphaTween.from = lFrom;
        m_AlphaTween.to = lTo;
        m_AlphaTween.delay = lDelay;
        m_AlphaTween.onFinished = new List<EventDelegate> { lOnComplete };
        m_AlphaTween.ResetToBeginning();
        m_AlphaTween.PlayForward();
    }

    public void SetPosition(Vector3 lPosition)
    {
        m_CardBase.transform.localPosition = lPosition;
    }

    public void SetAlpha(float lAlpha)
    {
        m_CardBase.alpha = lAlpha;
    }

    public GameObject GetPointBall()
    {
        // Returns the "BallAnchor" object of the first grid child that has one, or null when no
        // child has one, including when the grid is empty.
        for (int i = 0; i < m_BallGrid.transform.childCount; ++i)
        {
            Transform child = m_BallGrid.transform.GetChild(i).transform.Find("BallAnchor");
            if (child != null)
            {
                return child.gameObject;
            }
        }

        return null; 
    }

    public GameObject GetGem()
    {
        // Only rare missions have a gem, the rare corner object; other missions return null.
        if (m_Mission.m_MissionType == Mission.EMissionType.Rare)
        {
            return m_RareCorner;
        }

        return null;
    }

    public void SetDepth(int lDepth)
    {
        GetComponent<UIPanel>().depth = lDepth;
        // The progress bar is drawn one depth above the card panel so it stays on top of the card.
        m_ProgressBar.SetDepth(lDepth + 1);
    }

    #endregion
}
