/*
 * Base for end-of-run pages: showing one enables a full-screen button whose click calls Next,
 * hiding the page disables that button, and the back button also calls Next, which by default just
 * hides the page.
 */
using System.Collections.Generic;
using UnityEngine;

public class EndFlowPage<T> : UISingletonScreen<T> where T : class
{
	public override void ShowMenu()
	{
		base.ShowMenu();
		this.m_FullScreenButton.gameObject.SetActive(true);
		// Assigning a new list replaces any earlier handlers, so repeated shows do not stack calls
		// to Next.
		this.m_FullScreenButton.onClick = new List<EventDelegate>
		{
			new EventDelegate(new EventDelegate.Callback(this.Next))
		};
	}

	public override void HideMenu()
	{
		base.HideMenu();
		this.m_FullScreenButton.gameObject.SetActive(false);
	}

	public virtual void Next()
	{
		this.HideMenu();
	}

	protected override void BackButton()
	{
		this.Next();
	}

	public virtual bool NeedToShow()
	{
		return true;
	}

	[SerializeField]
	private UIButton m_FullScreenButton;
}
