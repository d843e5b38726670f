/*
 * Spells a word as one letter object per character, cloned from a template into a table; each
 * letter has an "Uncollected" and a "Collected" label, and the first lCollectedCount letters show
 * the collected label. SetWord rebuilds the letters, shrinks the font until the word fits the
 * region widget, and sets a flag. The next Update starts _DelayedTable, which lays the table out a
 * frame later and, when animating, starts _DelayedTweens to fade and scale the collected letters
 * in one after another. The callback runs after the last letter's tween, or from
 * ForceAnimationEnd.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DailyWordDisplay : MonoBehaviour
{
    [SerializeField]
    private UITable m_Table = null;
    
    [SerializeField]
    private GameObject m_LetterTemplate = null;

	[SerializeField]
	private UIWidget m_RegionWidget = null;

	private List<Transform> m_CollectedList = null;
	private List<UILabel> m_AllLabels = null;
    private Action m_AnimationCallback = null;

    private bool m_Animated = false;
    private float m_AnimDelay = 0.0f;
    
    private bool m_NeedsUpdate = false;

	/// <summary>
	/// Passes no callback, so nothing is notified when an animation finishes.
	/// </summary>
	public void SetWord(string lWord, int lCollectedCount, bool lAnimate = false, float lAnimDelay = 0.0f)
	{
        SetWord(lWord, lCollectedCount, lAnimate, lAnimDelay, null);
	}
	
	/// <summary>
	/// This overload always animates.
	/// </summary>
	public void SetWord(string lWord, int lCollectedCount, float lAnimDelay, Action lAnimCallback = null)
	{
        SetWord(lWord, lCollectedCount, true, lAnimDelay, lAnimCallback);
	}
    
    private void SetWord(string lWord, int lCollectedCount, bool lAnimate, float lAnimDelay, Action lAnimCallback)
    {
        // A null or empty word leaves the current letters and callback untouched.
        if (string.IsNullOrEmpty(lWord))
        {
            return;
        }

	    if (m_RegionWidget == null)
	    {
		    m_RegionWidget = this.GetComponent<UIWidget>();
	    }

        m_AnimationCallback = lAnimCallback;
    
        lWord = lWord.ToUpper();
		
        Generic.DestroyChildren(m_Table.transform);
        m_Table.columns = lWord.Length;
        
        // The template is switched on while cloning so the copies start active, and it is hidden
        // again after the loop.
        m_LetterTemplate.SetActive(true);
        
        m_CollectedList = new List<Transform>();
		m_AllLabels = new List<UILabel>();

		float lTotalWidths = 0f;
		for (int i = 0; i < lWord.Length; ++i)
		{
			GameObject lLetter = (GameObject)GameObject.Instantiate(m_LetterTemplate);
			Generic.ObjectAttach(lLetter.transform, m_Table.transform);
			
			string lChar = lWord[i].ToString();
			lLetter.name = lChar;
			
			Transform lLetterTransform = lLetter.transform.Find("Uncollected");
			UILabel lLabel = lLetterTransform.GetComponent<UILabel>();
			lLabel.text = lChar;
			m_AllLabels.Add(lLabel);
			lLetterTransform.gameObject.SetActive(true);
			
			lLetterTransform = lLetter.transform.Find("Collected");
			lLabel = lLetterTransform.GetComponent<UILabel>();
			lLabel.text = lChar;
			m_AllLabels.Add(lLabel);
			// Width comes from the collected labels, with padding only between letters: three
			// letters 20 wide with padding 4 give 20+4+20+4+20 = 68.
			lTotalWidths += lLabel.width;
			if (i < lWord.Length - 1)
			{
				lTotalWidths += m_Table.padding.x;
			}

			// When animating, every collected label starts hidden, and only those within the
			// collected count are queued for the tweens.
			if (lAnimate)
			{
				lLetterTransform.gameObject.SetActive(false);
				
				if (i < lCollectedCount)
				{
					m_CollectedList.Add(lLetterTransform);
				}
			}
			else
			{
				lLetterTransform.gameObject.SetActive(i < lCollectedCount);
				lLetterTransform.localScale = Vector3.one;
			}
		}

		m_LetterTemplate.SetActive(false);
		
	    if (m_RegionWidget != null)
	    {
		    // Each pass lowers every label's font size by one and measures again from the even
		    // indices, which are the uncollected labels because each letter adds its uncollected
		    // label first. Two paddings are added for each letter except the last.
		    while (lTotalWidths > m_RegionWidget.width)
		    {
			    lTotalWidths = 0;
			    for (int i = 0; i < m_AllLabels.Count; i ++)
			    {
				    m_AllLabels[i].fontSize -= 1;
				    if (i % 2 == 0)
				    {
					    lTotalWidths += m_AllLabels[i].width;
					    if (i < (m_AllLabels.Count - 2))
					    {
						    lTotalWidths += m_Table.padding.x*2;
					    }
				    }
			    }
		    }
	    }
	    
        m_Animated = lAnimate;
        m_AnimDelay = lAnimDelay;
        m_NeedsUpdate = true;
    }
    
    
    private void Update()
    {
        if (m_NeedsUpdate)
        {
            m_NeedsUpdate = false;
            
            // Stopping first cancels any table or tween coroutine still running for a previous
            // word.
            StopAllCoroutines();
            StartCoroutine(_DelayedTable());
        }
    }
    
    public void ForceAnimationEnd()
    {
        // ForceAnimationEnd puts every queued letter at its tween end state and runs the callback.
        // Clearing m_Animated makes the following _DelayedTable only reposition, without starting
        // the tweens again.
        StopAllCoroutines();
        
        if (m_CollectedList != null)
        {
            for (int i = 0; i < m_CollectedList.Count; ++i)
            {
               _ForceTweenEnd(m_CollectedList[i].gameObject);
            }
        }
        
        if (m_AnimationCallback != null)
        {
            m_AnimationCallback();
        }
        
        m_Animated = false;
        
        StartCoroutine(_DelayedTable());
    }
    
    /// <summary>
    /// The object must carry TweenAlpha and TweenScale, and a UILabel on the same transform.
    /// </summary>
    private void _ForceTweenEnd(GameObject lObject)
    {
        lObject.SetActive(true);
        
        TweenAlpha lAlpha = lObject.GetComponent<TweenAlpha>();
        TweenScale lScale = lObject.GetComponent<TweenScale>();
        
        lAlpha.enabled = false;
        lScale.enabled = false;
        
        lAlpha.transform.GetComponent<UILabel>().alpha = lAlpha.to;
        lScale.transform.localScale = lScale.to;
    }

	private IEnumerator _DelayedTable()
	{
		// The letters exist for one frame before the table lays them out, and the second wait puts
		// the tweens one frame after that layout.
		yield return null;

		m_Table.transform.localPosition = new Vector3(-m_Table.padding.x, 0f, 0f);
		m_Table.Reposition();
		m_Table.repositionNow = true;

		yield return null;

		if (m_Animated)
		{
			StartCoroutine(_DelayedTweens(m_AnimDelay));
		}
	}

	private IEnumerator _DelayedTweens(float lAnimDelay)
	{
		// Real time keeps the delay and the per-letter waits independent of the time scale.
		float lStartTime = Time.realtimeSinceStartup;
		if (lAnimDelay > 0)
		{
			while (Time.realtimeSinceStartup < lStartTime + lAnimDelay)
			{
				yield return null;
			}
		}

		for (int i = 0; i < m_CollectedList.Count; ++i)
		{
			m_CollectedList[i].gameObject.SetActive(true);

			UITweener lTween = m_CollectedList[i].GetComponent<TweenAlpha>();
			lTween.delay = 0.0f;
			lTween.ResetToBeginning();
			lTween.PlayForward();

			lTween = m_CollectedList[i].GetComponent<TweenScale>();
			lTween.delay = 0.0f;
			lTween.ResetToBeginning();
			lTween.PlayForward();

			// The sound is taken from the letter object, which is the parent of its Collected
			// label.
			AudioSource lDing = m_CollectedList[i].parent.GetComponent<AudioSource>();
			if (lDing != null)
			{
				lDing.Play();
			}

			// Waiting for the scale tween's duration is what makes the letters appear one after
			// another.
			lStartTime = Time.realtimeSinceStartup;
			while (Time.realtimeSinceStartup < lStartTime + lTween.duration)
			{
				yield return null;
			}
		}

		if (m_AnimationCallback != null)
		{
			m_AnimationCallback();
		}
	}

	public void RepositionTable()
	{
		m_Table.Reposition();
	}
}
