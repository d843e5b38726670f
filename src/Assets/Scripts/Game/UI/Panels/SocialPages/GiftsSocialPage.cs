/*
 * Lists outstanding gift bulletins as tiles in the social page's grid and lets the player open
 * each. SetGifts stores the list and rebuilds at once if the page is active; OnConnected shows a
 * no-gifts marker when nothing has arrived or the list is empty, otherwise rebuilds tiles only
 * when m_ShouldRegenerate is set, then repositions the grid and refreshes badges. Collecting a
 * tile opens GiftBoxPage, and when it reports the gift opened the tile and gift are removed and
 * the grid rebuilt.
 */
using EvneDor;
using EvneDor.MiderelTrollRace2.Gifting;
using System.Collections.Generic;
using UnityEngine;

public class GiftsSocialPage : SocialPageBase
{
    [SerializeField] GameObject m_NoGifts;
    [SerializeField] float m_RepositionOffset;

    /// <summary>
    /// Set on disable and after a gift opens, so the next OnConnected rebuilds the tiles.
    /// </summary>
    bool m_ShouldRegenerate = true;
    List<GiftBulletin> m_GiftsOutstanding;
    bool m_BulletinsArrived;
    GiftListTile m_ActiveGiftingTile;
    GiftBulletin m_ActiveGift;

    public override void OnDisable()
    {
        m_ShouldRegenerate = true;
        base.OnDisable();
    }

    protected override void OnConnected()
    {
        base.OnConnected();
        // The empty case also clears the grid so stale tiles do not linger.
        if ((m_BulletinsArrived == false) ||
            (m_GiftsOutstanding == null) ||
            (m_GiftsOutstanding.Count == 0))
        {
            m_NoGifts.SetActive(true);
            Generic.DestroyChildren(m_FFGrid.transform);
        }
        else if (m_ShouldRegenerate)
        {
            m_NoGifts.SetActive(false);
            //First destroy all old entries
            Generic.DestroyChildren(m_FFGrid.transform);

            //Create new rows
            for (int i = 0; i < m_GiftsOutstanding.Count; i++)
            {
                GameObject row = (GameObject)Instantiate(m_ListTemplate);
                row.name = string.Format("GiftEntry_{0}", i);
                Generic.ObjectAttach(row.transform, m_FFGrid.transform);

                BadgeComponent lBadge = row.GetComponentInChildren<BadgeComponent>();
                // Badge ids follow row names, GiftEntry_ plus index, so they shift when the list
                // shrinks and is rebuilt.
                lBadge.BadgeIdentifier = row.name;

                GiftListTile rowData = row.GetComponent<GiftListTile>();

                // OnCollect is bound by name; parameters 0 and 1 must match its (GiftListTile,
                // GiftBulletin) order.
                EventDelegate lCallback = new EventDelegate(this, "OnCollect");
                lCallback.parameters[0].value = rowData;
                lCallback.parameters[1].value = m_GiftsOutstanding[i];

                rowData.Init(m_GiftsOutstanding[i], lCallback);
            }

            if (m_GiftsOutstanding.Count > 0)
            {
                m_DragControll.SetActive(true);
            }

            m_ShouldRegenerate = false;
        }

        // Reset Positions
        m_ItemTable.Reposition();
        m_FFGrid.ResetPosition();
        // A positive offset lowers the grid by that many local units after the reset.
        m_FFGrid.transform.localPosition -= Vector3.up * m_RepositionOffset;

        UISingletonScreen<MainMenuScreen>.Instance.CreateGiftBadges();
        // now assement flags
        SingletonMonoBehaviour<BadgeManager>.Instance.RefreshBadgesForScreen(SingletonMonoBehaviour<UI>.Instance.GetPanel("InnerSocialMenu"));
        SingletonMonoBehaviour<BadgeManager>.Instance.RefreshBadgesForScreen(GetComponent<UIPanel>());
    }

    void OnCollect(GiftListTile lTile, GiftBulletin lGift)
    {
        m_ActiveGiftingTile = lTile;
        m_ActiveGift = lGift;
        UISingletonScreen<GiftBoxPage>.Instance.ShowMenu(lGift, _GiftOpenCallback);
    }

    /// <summary>
    /// If the gift was not opened nothing changes; the active tile and gift stay set until the next
    /// collect.
    /// </summary>
    void _GiftOpenCallback(bool lDidOpen)
    {
        if (lDidOpen)
        {
            m_ActiveGiftingTile.gameObject.SetActive(false);
            Destroy(m_ActiveGiftingTile.gameObject);

            // This is the same list object passed to SetGifts, so the caller's list loses the gift
            // too.
            m_GiftsOutstanding.Remove(m_ActiveGift);

            m_ShouldRegenerate = true;
            OnConnected();
            m_ActiveGiftingTile = null;
            m_ActiveGift = null;
        }
    }

    public void SetGifts(List<GiftBulletin> lBulletins)
    {
        m_GiftsOutstanding = lBulletins;
        m_BulletinsArrived = true;
        // While inactive the rebuild waits for the next OnConnected.
        if (gameObject.activeInHierarchy)
        {
            OnConnected();
        }
    }

    public void Beg()
    {
    }
}
