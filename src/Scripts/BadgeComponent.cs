/*
 * Places a counter badge on a UI widget and keeps it positioned, bound and animated. AttachBadge
 * creates the badge prefab from BadgeManager under a parent widget. It binds the badge's first
 * PropertyBinding to this component's BadgeCount, which reads the RefCount of the stored
 * ScreenButtonReference. Every Update re-anchors the badge to its chosen corner and destroys it
 * once that count reaches zero. Attaching, removing or changing activity re-evaluates whether the
 * scale tween runs, and OnClick hands the component to OnClear once, only while it counts as
 * active.
 */
using UnityEngine;

public class BadgeComponent : MonoBehaviour
{
	public enum EBadgeLocation
	{
		None = -1,
		TopLeft = 0,
		TopRight = 1,
		BottomLeft = 2,
		BottomRight = 3
	}

	public EBadgeLocation m_badgeLocation = EBadgeLocation.TopRight;

	public string BadgeIdentifier;

	public int xOffset;

	public int yOffset;

	public TweenScale m_scaleComponent;

	public System.Action<BadgeComponent> OnClear;

	private BadgeManager.ScreenButtonReferenceWithCallback.ScreenButtonReference _badgeRef;

	private GameObject m_badgeInstance;

	private bool _isActive;

	/// <summary>
	/// With a reference attached, the local flag counts only while the reference itself is active;
	/// with no reference, the local flag alone decides.
	/// </summary>
	public bool IsActive
	{
		get
		{
			if (_badgeRef != null && _badgeRef.IsActive)
			{
				return _isActive;
			}
			if (_badgeRef == null)
			{
				return _isActive;
			}
			return false;
		}
	}

	/// <summary>
	/// This is the bound source of the badge label, and returning zero here with no reference also
	/// makes Update destroy the badge.
	/// </summary>
	public int BadgeCount
	{
		get
		{
			if (_badgeRef == null)
			{
				return 0;
			}
			return _badgeRef.RefCount;
		}
	}

	/// <summary>
	/// Falls back to the GameObject name, so an unset identifier is never empty.
	/// </summary>
	public void Awake()
	{
		if (string.IsNullOrEmpty(BadgeIdentifier))
		{
			BadgeIdentifier = base.gameObject.name;
		}
	}

	public void OnEnable()
	{
		UpdateBadgeAttachmentPosition();
		UpdateTweenState();
	}

	public bool HasBadge()
	{
		return m_badgeInstance != null;
	}

	/// <summary>
	/// The scale tween is enabled only while a badge instance exists; when the object is active in
	/// the hierarchy, the check is handed to InvokeFrameFF by method name, otherwise it runs
	/// immediately.
	/// </summary>
	private void UpdateTweenState()
	{
		if (m_scaleComponent != null)
		{
			if (base.gameObject.activeInHierarchy)
			{
				this.InvokeFrameFF("UpdateTweenState_NextFrame");
			}
			else
			{
				UpdateTweenState_NextFrame();
			}
		}
	}

	private void UpdateTweenState_NextFrame()
	{
		m_scaleComponent.enabled = HasBadge();
	}

	/// <summary>
	/// Does nothing if a badge already exists or the location is None, so repeated calls keep the
	/// first reference and activity flag. The badge takes the parent's layer, and only the first
	/// PropertyBinding found, inactive ones included, is wired to BadgeCount.
	/// </summary>
	public void AttachBadge(UIWidget parent, BadgeManager.EBadgeType type, BadgeManager.ScreenButtonReferenceWithCallback.ScreenButtonReference badgeRef, bool isActive)
	{
		if (!(m_badgeInstance != null) && m_badgeLocation != EBadgeLocation.None)
		{
			_badgeRef = badgeRef;
			_isActive = isActive;
			m_badgeInstance = Object.Instantiate(SingletonMonoBehaviour<BadgeManager>.Instance.basicBadge);
			UIUtil.SetLayerRecursive(m_badgeInstance, parent.gameObject.layer);
			Generic.ObjectAttach(m_badgeInstance.transform, parent.transform);
			UpdateBadgeAttachmentPosition();
			PropertyReference source = new PropertyReference(this, "BadgeCount");
			m_badgeInstance.GetComponentsInChildren<PropertyBinding>(includeInactive: true)[0].source = source;
			m_badgeInstance.SetActive(isActive);
			UpdateTweenState();
		}
	}

	public void RemoveBadge()
	{
		if (m_badgeInstance != null)
		{
			SingletonMonoBehaviour<UI>.Instance.DestroyItemNGUI(m_badgeInstance);
			UpdateTweenState();
		}
	}

	/// <summary>
	/// The callback is cleared after it runs, so each subscription fires at most once.
	/// </summary>
	public void OnClick()
	{
		if (OnClear != null && IsActive)
		{
			OnClear(this);
			OnClear = null;
		}
	}

	/// <summary>
	/// The flag is stored even when no badge exists, so IsActive still sees it before a later
	/// attach.
	/// </summary>
	public void MakeActive(bool isActive)
	{
		if (m_badgeInstance != null)
		{
			m_badgeInstance.SetActive(isActive);
		}
		_isActive = isActive;
		UpdateTweenState();
	}

	public void Update()
	{
		UpdateBadgeAttachmentPosition();
		// A RefCount of zero, or no reference at all, destroys the instance and clears the field,
		// so HasBadge turns false and the tween is switched off.
		if (BadgeCount == 0 && m_badgeInstance != null)
		{
			Object.Destroy(m_badgeInstance);
			m_badgeInstance = null;
			UpdateTweenState();
		}
	}

	/// <summary>
	/// Anchors all four edges to the parent, so the badge is a square of its own width centred on a
	/// corner plus offsets; right-hand locations set left and right relative to 1, top locations
	/// set top and bottom relative to 1. Example: width 40, xOffset 5, yOffset 3 gives left -15,
	/// right 25, top 17, bottom -23, a centre 5 right of and 3 below the corner. Odd widths round
	/// down, so 41 uses a half-size of 20.
	/// </summary>
	private void UpdateBadgeAttachmentPosition()
	{
		if (!(m_badgeInstance == null))
		{
			UIWidget uIWidget = m_badgeInstance.GetComponent<UIWidget>();
			int num = uIWidget.width;
			UIUtil.SetDepthFromParent(uIWidget, 20);
			Transform parent = uIWidget.transform.parent;
			uIWidget.leftAnchor.target = parent;
			uIWidget.rightAnchor.target = parent;
			uIWidget.topAnchor.target = parent;
			uIWidget.bottomAnchor.target = parent;
			uIWidget.leftAnchor.absolute = -(num >> 1) + xOffset;
			uIWidget.rightAnchor.absolute = (num >> 1) + xOffset;
			uIWidget.topAnchor.absolute = (num >> 1) - yOffset;
			uIWidget.bottomAnchor.absolute = -(num >> 1) - yOffset;
			uIWidget.leftAnchor.relative = (m_badgeLocation == EBadgeLocation.TopRight || m_badgeLocation == EBadgeLocation.BottomRight) ? 1f : 0f;
			uIWidget.rightAnchor.relative = (m_badgeLocation == EBadgeLocation.TopRight || m_badgeLocation == EBadgeLocation.BottomRight) ? 1f : 0f;
			uIWidget.topAnchor.relative = (m_badgeLocation == EBadgeLocation.TopRight || m_badgeLocation == EBadgeLocation.TopLeft) ? 1f : 0f;
			uIWidget.bottomAnchor.relative = (m_badgeLocation == EBadgeLocation.TopRight || m_badgeLocation == EBadgeLocation.TopLeft) ? 1f : 0f;
			uIWidget.UpdateAnchors();
		}
	}
}
