/*
 * Counts a score label up in steps while extra blur copies show the same number, and plays a start
 * sound that switches to a loop. CountUp stores the range, duration and callback, then runs the
 * counting and audio coroutines side by side. ShowCompleteScore ends both at once: it shows the
 * final value, brings the alpha back to normal, hides the blur copies and runs the callback.
 * CompleteCountInstant reaches the same end straight away.
 */
using System;
using System.Collections;
using UnityEngine;

public class BlurCounter : MonoBehaviour
{
	[Header("-= Score Labels =-")]
	[SerializeField]
	private UILabel m_PrimaryLabel;
	[SerializeField]
	private UILabel[] m_BlurLabels;

	[Header("-= Alpha Controls =-")]
	[Range(0, 1)][SerializeField]
	private float m_AlphaNormal;
	[Range(0, 1)][SerializeField]
	private float m_AlphaCounting;

	[Header("-= Audio =-")]
	[SerializeField]
	private AudioSource m_ScoreCountStart;
	[SerializeField]
	private AudioSource m_ScoreCountLoop;
	
	// Counting
	private Action m_OnComplete;
	private int m_FromValue;
	private int m_ToValue;
	private float m_OverTime;
	private int m_Steps;
	private bool m_Counting;

	public void ShowValue(int lValue)
	{
		m_PrimaryLabel.alpha = m_AlphaNormal;
		m_PrimaryLabel.text = lValue.ToString();

		for (int i = 0; i < m_BlurLabels.Length; i++)
		{
			m_BlurLabels[i].gameObject.SetActive(false);
		}
	}

	public void CountUp(int lFromValue, int lToValue, float lOverTime, Action lOnComplete, int lSteps = 50)
	{
		if (m_PrimaryLabel == null)
		{
			Debug.LogError("Unable to count value without a primary value label.");
			return;
		}

		m_OnComplete = lOnComplete;
		m_FromValue = lFromValue;
		m_ToValue = lToValue;
		m_OverTime = lOverTime;
		m_Steps = lSteps;
		m_Counting = true;

		StartCoroutine("_Counting");
		StartCoroutine("_CountAudio");
	}

	private IEnumerator _Counting()
	{
		// Setup
		m_PrimaryLabel.alpha = m_AlphaCounting;
		for (int i = 0; i < m_BlurLabels.Length; i++)
		{
			m_BlurLabels[i].gameObject.SetActive(true);
		}

		// At most 50 steps: counting to 1000 gives a step of 20 every duration/50 seconds, and
		// counting to 10 gives 10 steps of 1.
		int lSteps = Mathf.Min(m_ToValue, 50);
		int lInc = Mathf.CeilToInt(Mathf.Max((float)m_ToValue / lSteps, 1f));
		int lScore = m_FromValue;
		float lTimeIncrement = m_OverTime / lSteps;

		// The last step is capped at the target, so the label never goes past it.
		while (lScore < m_ToValue)
		{
			lScore = Mathf.Min(lScore + lInc, m_ToValue);
			
			m_PrimaryLabel.text = lScore.ToString();
			for (int i = 0; i < m_BlurLabels.Length; i++)
			{
				m_BlurLabels[i].text = m_PrimaryLabel.text;
			}
			yield return new WaitForSeconds(lTimeIncrement);
		}

		ShowCompleteScore();
	}

	private IEnumerator _CountAudio()
	{
		m_ScoreCountStart.gameObject.SetActive(true);
		float lTime = 0;
		
		while (m_Counting)
		{
			// The loop sound takes over once the start clip's length has passed, and the audio
			// coroutine runs until counting stops.
			lTime += Time.deltaTime;

			if (lTime >= m_ScoreCountStart.clip.length)
			{
				m_ScoreCountStart.gameObject.SetActive(false);
				m_ScoreCountLoop.gameObject.SetActive(true);
			}
			
			yield return null;
		}
	}

	public void CompleteCountInstant(bool lUseCallback)
	{
		if (!lUseCallback)
		{
			// Passing false drops the callback, so ending early notifies no one.
			m_OnComplete = null;
		}
		
		ShowCompleteScore();
	}

	private void ShowCompleteScore()
	{
		// This stops the counting and audio coroutines together.
		StopAllCoroutines();
		
		m_ScoreCountStart.gameObject.SetActive(false);
		m_ScoreCountLoop.gameObject.SetActive(false);
		
		m_PrimaryLabel.text = m_ToValue.ToString();
		m_PrimaryLabel.alpha = m_AlphaNormal;
		for (int i = 0; i < m_BlurLabels.Length; i++)
		{
			m_BlurLabels[i].gameObject.SetActive(false);
		}
		
		m_Counting = false;
		
		if (m_OnComplete != null)
		{
			m_OnComplete();
		}
	}
}
