/*
 * Plays a looping sparkle effect on one sprite at a time. It waits a random time between minTime
 * and maxTime, then picks a random sprite from m_sparkles and starts its alpha, rotation and scale
 * tweens. It then fades that sprite out by reversing the alpha tween, and goes back to waiting.
 * Update counts _stateTimeRemain down and moves to the next EState, and SetState sets the new
 * countdown for that state. OnEnable restarts the cycle in kWait with every sparkle stopped and
 * hidden.
 */
using UnityEngine;
using System.Collections.Generic;

public class RazzleDazzle : MonoBehaviour
{
    private enum EState
    {
        kWait = 0,
        kFadeIn,
        kFadeOut,
        Count
    };
    public float minTime = 2f;
    public float maxTime = 5f;
    public List<UISprite> m_sparkles;

    /// <summary>
    /// Current phase of the wait, fade-in and fade-out cycle; Update only moves it forward through
    /// SetState.
    /// </summary>
    private EState _state = 0;
    /// <summary>
    /// Seconds left before Update moves to the next state; SetState sets it again on each change.
    /// </summary>
    private float _stateTimeRemain;
    /// <summary>
    /// The sprite picked in kFadeIn, which kFadeOut reverses; it must be set before the first
    /// kFadeOut, and the cycle order guarantees that.
    /// </summary>
    private UISprite _currentSparkle;
	
	public void OnStart()
	{
		ResetRazzleDazzle();
	}
	
	public void ResetRazzleDazzle()
	{
		for( int i = 0; i < m_sparkles.Count; ++i )
		{
			m_sparkles[i].alpha = 0;
		}
	}

    public void OnEnable()
    {
        // Each enable starts a fresh random wait, so the first sparkle never appears at once.
        _stateTimeRemain = UnityEngine.Random.Range( minTime, maxTime );
        _state = EState.kWait;

        for (int i = 0; i < m_sparkles.Count; ++i)
        {
            // Stopping the tweens first keeps a tween left running from before the disable from
            // raising the alpha after it is zeroed.
            UIUtil.DisableAllTweens(m_sparkles[i].gameObject);
            m_sparkles[i].alpha = 0;
        }
    }

    void Update()
    {
        _stateTimeRemain -= Time.fixedDeltaTime;
        if (_stateTimeRemain <= 0f)
        {
            // The next state is the next enum value; kFadeOut + 1 is Count, which wraps back to
            // kWait.
            EState newState = (EState)((int)_state + 1);
            if (newState == EState.Count)
            {
                newState = EState.kWait;
            }

            SetState( newState );
		}
	}
	
	public void SetActiveTrueCallback()
	{
		SetActive(true);
	}
	
	/// <summary>
	/// Rewinds this object's TweenScale and runs it only while active; a parent UIButton is
	/// disabled while active and enabled again when not.
	/// </summary>
	public void SetActive( bool pActive )
	{
		TweenScale tween = GetComponent<TweenScale>();
		tween.ResetToBeginning();
		
		tween.enabled = pActive;
		
		var button = GetComponentInParent<UIButton>();
		if( button != null )
		{
			button.enabled = !pActive;
		}
	}
	
	private void SetState( EState eState )
	{
		switch( eState )
		{
			case EState.kWait:
				_stateTimeRemain = UnityEngine.Random.Range( minTime, maxTime );
				break;
			case EState.kFadeIn:
			{
				// The integer Random.Range excludes its upper bound, so the index falls in 0 to
				// Count - 1.
				_currentSparkle = m_sparkles[ UnityEngine.Random.Range( 0, m_sparkles.Count ) ];
				
				TweenAlpha alphaTween = _currentSparkle.GetComponent<TweenAlpha>();
				alphaTween.ResetToBeginning();
				alphaTween.PlayForward();
				
				TweenRotation rotTween = _currentSparkle.GetComponent<TweenRotation>();
				rotTween.ResetToBeginning();
				rotTween.PlayForward();
				
				TweenScale scaleTween = _currentSparkle.GetComponent<TweenScale>();
				scaleTween.ResetToBeginning();
				scaleTween.PlayForward();
				
				// Fade-in lasts until the fade-out must start for the reversed alpha to end with
				// the rotation: with rotation 3 s and alpha 1 s, fade-out starts at 2 s and ends
				// at 3 s.
				_stateTimeRemain = rotTween.duration - alphaTween.duration;
			}
				break;
			case EState.kFadeOut:
				TweenAlpha tweenAlpha = _currentSparkle.GetComponent<TweenAlpha>();
				tweenAlpha.PlayReverse();
				// The reversed alpha tween runs for its full duration, so the wait starts once the
				// sparkle is fully hidden.
				_stateTimeRemain = tweenAlpha.duration;
				break;
		}
		_state = eState;
	}
}
