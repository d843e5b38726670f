// Shows queued toasts one after another in the "ToastMessage" panel, each for
// a few seconds, and writes each to the log.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Toasts play one at a time: QueueToast starts one only when nothing is showing, and Update moves
/// to the next when the current toast's time runs out.
/// </summary>
public class ToastManager : SingletonMonoBehaviour<ToastManager>
{
    public float m_DisplayTime = 2.5f;

    private Queue<ToastMessageData> m_Queue = new Queue<ToastMessageData>();
    private ToastMessageData m_Current;
    /// <summary>
    /// Seconds left for the current toast, set from m_DisplayTime each time ShowNext takes one from
    /// the queue.
    /// </summary>
    private float m_TimeLeft;

    public void QueueToast(ToastMessageData pData)
    {
        m_Queue.Enqueue(pData);
        if (m_Current == null)
        {
            ShowNext();
        }
    }

    public void ClearAllToasts()
    {
        m_Queue.Clear();
        // With m_Current null, Update stops counting down and the next QueueToast shows its toast
        // at once.
        m_Current = null;
        Show(false);
    }

    private void Update()
    {
        if (m_Current != null)
        {
            // Unscaled time keeps toasts counting down even when the game's time scale is zero.
            m_TimeLeft -= Time.unscaledDeltaTime;
            if (m_TimeLeft <= 0f)
            {
                ShowNext();
            }
        }
    }

    private void ShowNext()
    {
        // An empty queue leaves m_Current null, which hides the panel and lets the next QueueToast
        // start at once.
        m_Current = m_Queue.Count > 0 ? m_Queue.Dequeue() : null;
        if (m_Current == null)
        {
            Show(false);
            return;
        }
        m_TimeLeft = m_DisplayTime;
        // The progress part appears only when controlMax is above zero; e.g. controlValue 3 and
        // controlMax 10 log " (3/10)".
        Debug.Log("[Toast] " + m_Current.text + (m_Current.controlMax > 0 ? string.Format(" ({0}/{1})", m_Current.controlValue, m_Current.controlMax) : ""));
        UIPanel lPanel = Show(true);
        if (lPanel != null)
        {
            UILabel lLabel = lPanel.GetComponentInChildren<UILabel>(true);
            if (lLabel != null)
            {
                lLabel.text = m_Current.text;
            }
            UISprite lSprite = lPanel.GetComponentInChildren<UISprite>(true);
            // A toast with no sprite name leaves the sprite the panel already shows.
            if (lSprite != null && !string.IsNullOrEmpty(m_Current.spriteName))
            {
                UI.Instance.SetSprite(lSprite, m_Current.spriteName);
            }
        }
        if (m_Current.sound != null && AudioPoolManager.Instance != null)
        {
            AudioPoolManager.Instance.PlayClip(m_Current.sound, 1f);
        }
    }

    private UIPanel Show(bool pShow)
    {
        return UI.Instance != null ? UI.Instance.DisplayPanel("ToastMessage", pShow) : null;
    }
}
