// Stand-in for NGUI's UIButton (outside code, not served): a click sent to its GameObject runs its onClick list.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : UIButtonColor
{
    public static UIButton current;

    public List<EventDelegate> onClick = new List<EventDelegate>();

    [SerializeField] private bool m_IsEnabled = true;

    /// <summary>
    /// Kept as a flag, while NGUI toggles the collider.
    /// </summary>
    public bool isEnabled
    {
        get { return enabled && m_IsEnabled; }
        set
        {
            m_IsEnabled = value;
            SetState(value ? State.Normal : State.Disabled, true);
        }
    }

    // NGUI sends OnClick to the GameObject that was clicked.
    private void OnClick()
    {
        if (current != null || !isEnabled)
        {
            return;
        }
        current = this;
        try
        {
            EventDelegate.Execute(onClick);
        }
        finally
        {
            current = null;
        }
    }
}
