/*
 * Animates a mission point ball flying to a target, with a primary position tween, an arcing
 * offset tween, a scale tween, a fade and any extra tweeners. TweenPoint restarts them all
 * together from the ball's current local position, and the caller's callback runs when the primary
 * tween finishes. Reset rewinds and disables every tween and hides the fade object. Awake calls
 * Reset, so a ball starts idle until TweenPoint is called.
 */
using System.Collections.Generic;
using UnityEngine;

public class MissionPointBall : MonoBehaviour
{
    #region Public Variabes

    [SerializeField] private TweenPosition m_PrimaryTween;
    [SerializeField] private TweenPosition m_ArcingTween;
    [SerializeField] private TweenScale m_ScaleTween;
    [SerializeField] private GameObject m_FadeObject;
    [SerializeField] private TweenAlpha m_FadeTween;
    [SerializeField] private UITweener[] m_OtherTweens;

    #endregion

    #region Private Variabes

    private EventDelegate m_Callback;

    #endregion

    #region Unity Methods

    private void Awake()
    {
        // Called before any TweenPoint, so the prefab never plays its tweens on its own.
        Reset();
    }

    #endregion

    #region Public Methods

    public void TweenPoint(Vector3 lTargetPos, EventDelegate lCallback)
    {
        m_Callback = lCallback;

        // The flight starts from wherever the ball sits now, so the caller places it before
        // calling.
        m_PrimaryTween.from = transform.localPosition;
        m_PrimaryTween.to = lTargetPos;
        m_PrimaryTween.ResetToBeginning();
        m_PrimaryTween.PlayForward();
        m_PrimaryTween.enabled = true;

        m_ArcingTween.ResetToBeginning();
        m_ArcingTween.PlayForward();
        m_ArcingTween.enabled = true;

        m_ScaleTween.ResetToBeginning();
        m_ScaleTween.PlayForward();
        m_ScaleTween.enabled = true;

        // The fade object is reactivated here because Reset deactivates it.
        m_FadeObject.SetActive(true);
        m_FadeTween.ResetToBeginning();
        m_FadeTween.PlayForward();
        m_FadeTween.enabled = true;

        for (int i = 0; i < m_OtherTweens.Length; ++i)
        {
            m_OtherTweens[i].ResetToBeginning();
            m_OtherTweens[i].PlayForward();
        }

        // The callback is attached only to the primary tween, so the arcing, scale and fade tweens
        // do not decide when it fires.
        m_PrimaryTween.onFinished = new List<EventDelegate> { lCallback };
    }

    public void Reset()
    {
        // The callback is cleared so a reset ball does not keep the previous flight's callback.
        m_PrimaryTween.onFinished = null;
        m_PrimaryTween.ResetToBeginning();
        m_ArcingTween.ResetToBeginning();
        m_ScaleTween.ResetToBeginning();
        m_FadeTween.ResetToBeginning();

        m_PrimaryTween.enabled = false;
        m_ArcingTween.enabled = false;
        m_ScaleTween.enabled = false;
        m_FadeTween.enabled = false;
        m_FadeTween.gameObject.SetActive(false);

        for (int i = 0; i < m_OtherTweens.Length; ++i)
        {
            m_OtherTweens[i].ResetToBeginning();
            m_OtherTweens[i].enabled = false;
        }
    }

    #endregion
}
