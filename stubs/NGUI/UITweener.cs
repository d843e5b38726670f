// Stand-in for NGUI's UITweener (outside code, not served): playing sets the end value at once; on the tween's next
// frame it stops there and runs onFinished (so that callbacks added just after playing run too).
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public static UITweener current;

    public List<EventDelegate> onFinished = new List<EventDelegate>();
    public float delay;
    public float duration = 1f;
    public int tweenGroup;

    [SerializeField] private bool m_Forward = true;

    // Puts the tweened value at a factor of the way from `from` (0) to `to` (1).
    protected abstract void Apply(float pFactor);

    public void PlayForward()
    {
        Play(true);
    }

    public void PlayReverse()
    {
        Play(false);
    }

    private void Play(bool pForward)
    {
        m_Forward = pForward;
        Apply(pForward ? 1f : 0f);
        enabled = true;
    }

    public void ResetToBeginning()
    {
        Apply(m_Forward ? 0f : 1f);
    }

    public void AddOnFinished(EventDelegate.Callback del)
    {
        if (onFinished == null)
        {
            onFinished = new List<EventDelegate>();
        }
        onFinished.Add(new EventDelegate(del));
    }

    public void RemoveOnFinished(EventDelegate del)
    {
        onFinished?.Remove(del);
    }

    private void Update()
    {
        Apply(m_Forward ? 1f : 0f);
        enabled = false;
        UITweener lPrevious = current;
        current = this;
        try
        {
            EventDelegate.Execute(onFinished);
        }
        finally
        {
            current = lPrevious;
        }
    }
}
