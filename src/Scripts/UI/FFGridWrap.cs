// The radial item wheel (characters, outfits, shop tabs) that centres on one child
// and reports the centred child; nothing animates, so centring lands at once.
using UnityEngine;

/// <summary>
/// Centring moves this transform by the negative of the child's local position, so the child lands
/// at the grid's origin with no spring or scroll motion.
/// </summary>
public class FFGridWrap : MonoBehaviour
{
    public int itemSize = 100;
    public int m_OnScreenItems = 3;

    /// <summary>
    /// Stored by CenterOnChildCallback and run on every CenterOnChild, the centre callback before
    /// the finish callback.
    /// </summary>
    private SpringPanel.OnFinished m_OnFinished;
    private UICenterOnChild.OnCenterCallback m_OnCenter;

    public UIScrollView ScrollView
    {
        // Looked up among the parents on each access; null when no ancestor has one, which
        // DragCallback checks.
        get { return GetComponentInParent<UIScrollView>(); }
    }

    public int ItemCount
    {
        get { return transform.childCount; }
    }

    public void Init()
    {
        ResetPosition();
    }

    public void CenterOnChildCallback(SpringPanel.OnFinished pOnFinished, UICenterOnChild.OnCenterCallback pOnCenter)
    {
        m_OnFinished = pOnFinished;
        m_OnCenter = pOnCenter;
    }

    public void DragCallback(UIScrollView.OnDragNotification pOnDragStarted, UIScrollView.OnDragNotification pOnDragFinished)
    {
        UIScrollView lScrollView = ScrollView;
        if (lScrollView != null)
        {
            lScrollView.onDragStarted = pOnDragStarted;
            lScrollView.onDragFinished = pOnDragFinished;
        }
    }

    public void ResetPosition()
    {
        transform.localPosition = Vector3.zero;
    }

    public void CenterOnChild(string pName)
    {
        // Transform.Find searches children by name; an unknown name does nothing, and no callbacks
        // run.
        Transform lChild = transform.Find(pName);
        if (lChild != null)
        {
            CenterOnChild(lChild);
        }
    }

    public void CenterOnChild(Transform pChild)
    {
        // E.g. a child at (200, 0, 0) moves the grid to (-200, 0, 0).
        transform.localPosition = -pChild.localPosition;
        if (m_OnCenter != null)
        {
            m_OnCenter(pChild.gameObject);
        }
        if (m_OnFinished != null)
        {
            m_OnFinished();
        }
    }
}
