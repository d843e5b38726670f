/*
 * Shows a list of missions as a vertical stack of MissionCard objects, with m_Missions[0] as the
 * front card. Each card is named "Mission_" plus the mission name, and later lookups find cards by
 * that name. Cards past m_VisibleLimit share the last visible slot and stay hidden until they move
 * up. Skipping goes from a card's skip button to SkipMission, then a yes/no Message, then
 * _ConfirmSkip, which asks MissionManager for a replacement. The top card is then popped and the
 * new mission pushed on the end. OnCardSlideComplete fires when the last visible card finishes
 * sliding in.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MissionGroupDisplay : MonoBehaviour
{
    #region Public Variables

    [SerializeField] private GameObject m_MissionCardTemplate;
    [SerializeField] private int m_VisibleLimit;
    [SerializeField] private int m_Spacing;
    [Range(0.0f, 1.0f)]
    [SerializeField] private float m_DarkenScale;
    [SerializeField] private float m_AnimDelayOffset;
    [SerializeField] private bool m_ForceComplete;

    #endregion

    #region Private Variables

    /// <summary>
    /// Order is stack order: index 0 is the front card, and each card's depth is Count minus its
    /// index.
    /// </summary>
    private List<Mission> m_Missions;
    private Mission m_SkippingMission;
    private bool m_AllowSkip;

    private EventDelegate m_SlideCallback;

    #endregion

    #region Public Events

    public event Action OnCardSlideComplete;

    #endregion

    #region Public Functions

    public void Init(Mission[] lMissions, bool lAllowSkip, bool lAnimate=true)
    {
        // The array is copied into a new list; the List overload instead keeps the caller's list
        // itself.
        Init(new List<Mission>(lMissions), lAllowSkip, lAnimate);
    }

    public void Init(List<Mission> lMissions, bool lAllowSkip, bool lAnimate=true)
    {
        m_AllowSkip = lAllowSkip;
        // One delegate is made per Init and reused for every slide, so only the chosen card raises
        // OnCardSlideComplete.
        m_SlideCallback = new EventDelegate(_OnSlideComplete);

        // Existing cards are destroyed before the new set is built, so Init replaces the stack.
        Generic.DestroyChildren(transform);

        m_Missions = lMissions;

        for (int i = 0; i < m_Missions.Count; ++i)
        {
            MissionCard lCard = CreateTile(m_Missions[i], i);
            UpdateCardPosition(lCard, i, true, lAnimate);
        }
    }

    private MissionCard CreateTile(Mission lMission, int lIndex)
    {
        GameObject lTileObj = GameObject.Instantiate(m_MissionCardTemplate) as GameObject;
        lTileObj.name = "Mission_" + lMission.m_Name;
        Generic.ObjectAttach(lTileObj.transform, transform);
        MissionCard lNewCard = lTileObj.GetComponent<MissionCard>();
        lNewCard.SetDepth(m_Missions.Count - lIndex);

        // NGUI EventDelegate finds the method by its name, so renaming SkipMission breaks the skip
        // button. The mission is bound as the first argument.
        EventDelegate lDelegate = new EventDelegate(this, "SkipMission");
        lDelegate.parameters[0].value = lMission;

        lNewCard.Init(lMission, m_AllowSkip ? lDelegate : null, m_ForceComplete);
        lNewCard.SetCardOnTop(lIndex == 0);
        // Cards beyond the visible limit start inactive; UpdateCardPosition activates them when
        // their index comes within the limit.
        lNewCard.gameObject.SetActive(lIndex < m_VisibleLimit);

        return lNewCard;
    }

    public void SkipMission(Mission lMissionData)
    {
        // Completed missions cannot be skipped, and no prompt is shown for them.
        if (lMissionData.IsComplete())
        {
            return;
        }

        m_SkippingMission = lMissionData;
        UISingletonScreen<Message>.Instance.DisplayYesNoMessage(
            SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Missions_SkipMission.ToString()),
            string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Missions_SkipMissionConfirm.ToString()), SingletonMonoBehaviour<MissionManager>.Instance.CurrentCost),
            _ConfirmSkip, null, "Icon_Graphic_Mission1");
    }

    private void _ConfirmSkip()
    {
        if (m_SkippingMission != null)
        {
            // A null result leaves the stack and the pending mission unchanged.
            Mission lNewMission = SingletonMonoBehaviour<MissionManager>.Instance.SkipMission(m_SkippingMission, _ConfirmSkip);
            if (lNewMission != null)
            {
                PopTop();
                m_SkippingMission = null;
                PushNew(lNewMission);
            }
        }

    }

    private void UpdateCardPosition(MissionCard lCard, int lCardIndex, bool lCreation, bool lAnimated=true)
    {
        // Indexes past the limit are clamped to the last slot. With limit 3, spacing 100 and
        // darken scale 0.6: index 0 sits at y 0 with darken 0, index 1 at y −100 with darken 0.2,
        // and index 5 at slot 2, y −200, darken 0.4.
        int lScreenPos = Mathf.Clamp(lCardIndex, 0, m_VisibleLimit - 1);

        lCard.Darken(((float)lScreenPos / (float)m_VisibleLimit) * m_DarkenScale);

        Vector3 lNewPos = Vector3.up * lScreenPos * (-m_Spacing);
        // The tween starts two slots below the card's target, at slot 4, y −400, for the example's
        // index 5, so the card slides up into place.
        Vector3 lStartPos = Vector3.up * (lScreenPos + 2) * (-m_Spacing); // Head off the panel
        lCard.SetDepth(m_Missions.Count - lCardIndex);

        lCard.SetPosition(Vector3.up * (lScreenPos + 2) * (-m_Spacing)); // Move head off the panel (fixes anim race issue)

        if (lCardIndex < m_VisibleLimit && !lCard.gameObject.activeInHierarchy)
        {
            lCard.gameObject.SetActive(true);
        }

        // Only the last visible card gets the slide callback. Its delay is the longest, so the
        // event fires once, after the stack has settled.
        bool lSetCallback = (lCardIndex == Mathf.Min(m_VisibleLimit, m_Missions.Count) - 1);
        float lDelay = lScreenPos * m_AnimDelayOffset;

        if (lAnimated)
        {
            lCard.TweenPosition(lStartPos, lNewPos, lDelay, lSetCallback ? m_SlideCallback : null);
            // New cards fade in from 0. Moved cards above the limit also start from 0; the rest
            // fade from their current alpha (−1).
            lCard.TweenAlpha(lCreation ? 0 : (lCardIndex > m_VisibleLimit ? 0 : -1), 1.0f, lDelay);
        }
        else
        {
            lCard.SetPosition(lNewPos);
            lCard.SetAlpha(1.0f);

            // Without animation the callback runs at once, so listeners still get the event.
            if (lSetCallback && m_SlideCallback != null)
            {
                m_SlideCallback.Execute();
            }
        }
    }

    public void PopTop() //Bad name, I know
    {
        // Destroy takes effect at the end of the frame, but the remaining cards have other names,
        // so the lookups below are unaffected.
        Destroy(transform.Find("Mission_" + m_Missions[0].m_Name).gameObject);
        m_Missions.RemoveAt(0);

        for (int i = 0; i < m_Missions.Count; ++i)
        {
            MissionCard lCard = transform.Find("Mission_" + m_Missions[i].m_Name).GetComponent<MissionCard>();
            // Each remaining card moves up one slot, animated. Hidden cards that come within the
            // limit are activated and faded in.
            UpdateCardPosition(lCard, i, false);

            if (i == 0)
            {
                lCard.SetCardOnTop(true);
            }
        }
    }

    public Mission GetTopMission()
    {
        if (m_Missions != null && m_Missions.Count > 0)
        {
            return m_Missions[0];
        }

        return null;
    }

    public MissionCard TopCard
    {
        get
        {
            // If two missions share a name, Find returns the first matching child.
            Transform lCardObj = transform.Find("Mission_" + m_Missions[0].m_Name);
            if (lCardObj != null)
            {
                return lCardObj.GetComponent<MissionCard>();
            }

            return null;
        }
    }

    public void PushNew(Mission lMission)
    {
        if (m_Missions == null) { m_Missions = new List<Mission>(); }

        m_Missions.Add(lMission);
        // The new card goes to the back with depth 1, and it counts as the top card only when the
        // stack was empty.
        MissionCard lCard = CreateTile(lMission, m_Missions.Count - 1);
        UpdateCardPosition(lCard, m_Missions.Count - 1, true);
    }

    /// <summary>
    /// Only later positioning uses the new limit; cards already placed keep their position and
    /// visibility until repositioned.
    /// </summary>
    public void SetVisibleLimit(int lNewLimit)
    {
        m_VisibleLimit = lNewLimit;
    }

    public float Spacing { get { return m_Spacing; } }

    private void _OnSlideComplete()
    {
        if (OnCardSlideComplete != null)
        {
            OnCardSlideComplete();
        }
    }

    #endregion
}
