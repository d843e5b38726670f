/*
 * Shows a fill level by anchoring a soft-clipping panel to this widget and pulling the panel's
 * right edge in, so whatever the panel holds is cut off past the current value. SetValue records
 * where the shown value starts, the clamped target and the duration, then raises a flag. Update
 * eases the shown value toward the target over unscaled time, or jumps straight to it when the
 * duration is zero, and then redraws the panel. ForceAnimationEnd snaps to the target at once.
 */
using UnityEngine;

[RequireComponent(typeof(UIWidget))]
[ExecuteInEditMode]
public class ClippedProgressBar : MonoBehaviour
{ 
	public const float DEFAULT_ANIM_TIME = 1.5f;
    [SerializeField]
    private UIPanel m_ClippingPanel;
	[SerializeField]
	private UIPanel m_NonClippingPanel;
    [SerializeField][Range (0f, 1f)]
    private float m_Value = 0f;

    private float m_AnimationDuration = 0.0f;
    private float m_AnimationTime = 0.0f;
    private float m_PreAnimationValue = 0.0f;
	
	private float m_RealValue; // The value determined by the animation
    public float value 
    {
        get { return m_RealValue; }
        set { SetValue(value); }
    }
    
    private UIWidget m_Widget;
	private bool m_NeedUpdate;
    
    private UIWidget Widget
    {
        get 
        {
            if(m_Widget == null)
                m_Widget = GetComponent<UIWidget>();
            
            return m_Widget;
        }
    }
    
	/// <summary>
	/// A zero duration counts as not animating, even before Update has caught up with the target.
	/// </summary>
	public bool IsAnimating { get { if (m_AnimationDuration == 0) return false; return m_AnimationTime < m_AnimationDuration; } }


    private void Awake()
    {
        Init();
    }
    
    private void Update()
    {
        // The flag forces one redraw after SetValue even when the target equals the value already
        // shown.
        if (m_Value != m_RealValue || m_NeedUpdate)
        {
            if(m_AnimationDuration > 0)
            {
                // Unscaled time keeps the fill moving while the game's time scale is paused or
                // slowed.
                m_AnimationTime += Time.unscaledDeltaTime;
                if(m_AnimationTime > m_AnimationDuration) m_AnimationTime = m_AnimationDuration;
                // For example, going from 0.2 to 0.8 over 1.5 seconds, 0.75 seconds in gives a
                // shown value of 0.5.
                m_RealValue = Mathf.Lerp(m_PreAnimationValue, m_Value, (float)m_AnimationTime / (float)m_AnimationDuration);
            }
            else
            {
                m_RealValue = m_Value;
            }
            
            _UpdateFill();
        }
    }

	/// <summary>
	/// The non-clipping panel sits one depth above so its content draws over the clipped fill.
	/// </summary>
	public void SetDepth(int lDepth)
	{
		m_ClippingPanel.depth = lDepth;
		if (m_NonClippingPanel != null)
		{
			m_NonClippingPanel.depth = lDepth + 1;
		}
	}
	
    private void Init()
    {
        if(m_ClippingPanel != null)
        {
            m_ClippingPanel.clipping 	   = UIDrawCall.Clipping.SoftClip;
            m_ClippingPanel.clipSoftness   = Vector2.zero;
            m_ClippingPanel.SetAnchor(Widget.gameObject);
        }
    }

    private void _UpdateFill()
    {
        if(Widget != null && m_ClippingPanel != null)
        {
			// Right-edge offset: a widget 200 wide at value 0.25 gives -150, so the clip region
			// covers only the left 50 units.
			m_ClippingPanel.SetAnchor(Widget.gameObject, 0, 0, (int)(-Widget.width * (1f - m_RealValue)), 0);
			m_ClippingPanel.Refresh();
			m_ClippingPanel.SetDirty();
			m_ClippingPanel.RebuildAllDrawCalls();
			m_ClippingPanel.Update();
        }
		
		m_NeedUpdate = false;
    }

	public void ForceAnimationEnd()
	{
		m_AnimationDuration = 0f;
		m_AnimationTime = 0f;
		
		 m_RealValue = m_Value;
		_UpdateFill();
	}
	
	public void SetValue(float lValue, float lOverTime = 0)
	{
		// Starting from the shown value, not the old target, makes a value change during an
		// animation continue from where the bar is.
		m_PreAnimationValue = m_RealValue;
		m_AnimationDuration = lOverTime;
		m_AnimationTime = 0f;
		
		m_Value = Mathf.Clamp01(lValue);
		m_NeedUpdate = true;
	}
}
