/*
 * Base for pages that switch between a connected and a not-connected view depending on login
 * state. On enable it hides the error label and the drag control, then _SetupMenu asks the login
 * manager: when logged out it shows the not-connected view, and when logged in it shows the
 * connected view with the loading indicator and calls the overridable OnConnected hook. Disabling
 * destroys the grid's children, so nothing placed under it survives to the next enable.
 */
using UnityEngine;
using System.Collections.Generic;
using EvneDor;


public class SocialPageBase : MonoBehaviour 
{
	[Header("-= Online/Offline =-")]
	[SerializeField]protected GameObject m_Connected;
	[SerializeField]protected GameObject m_NotConnected;
	[SerializeField]protected GameObject m_LoadingIndicator;
	[SerializeField]protected UILabel m_ErrorLabel;
	
	[Header("-= Scrolling List List =-")]
	[SerializeField]protected GameObject m_ListTemplate;
	[SerializeField]protected FFGrid m_FFGrid;
	[SerializeField]protected UITable m_ItemTable;
	
	[SerializeField]protected GameObject m_DragControll;
	
	public virtual void OnEnable()
	{
		if(m_ErrorLabel != null)
		{
			m_ErrorLabel.gameObject.SetActive(false);
		}
		
		m_DragControll.SetActive(false);
		
		_SetupMenu();
	}
	
	public virtual void OnDisable()
	{
		if(m_FFGrid!=null)
		{
		    Generic.DestroyChildren(m_FFGrid.transform);
		}
	}
	
	/// <summary>
	/// Swaps the loading indicator for the error text; either object may be unassigned and is then
	/// skipped.
	/// </summary>
	protected void _DisplayError( string lError )
	{
		if( m_LoadingIndicator != null )
		{
			m_LoadingIndicator.SetActive(false);
		}
		
		if( m_ErrorLabel != null )
		{
			m_ErrorLabel.gameObject.SetActive(true);
			m_ErrorLabel.text = lError;
		}
	}

	protected virtual void _SetupMenu()
	{
		if(!_LoggedIn())
		{
			m_Connected.SetActive(false);
			m_NotConnected.SetActive(true);

			if( m_LoadingIndicator != null )
			{
				m_LoadingIndicator.SetActive(false);
			}
		}
		else
		{
			m_Connected.SetActive(true);
			m_NotConnected.SetActive(false);
			
			if( m_LoadingIndicator != null )
			{
				m_LoadingIndicator.SetActive(true);
			}

			OnConnected();
		}
	}
	
	bool _LoggedIn()
	{
		return FacebookLoginManager.Singleton.IsLoggedIn();
	}

	public void ConnectPressed()
	{
	}
	
	/// <summary>
	/// OnConnected runs only when the request has no error and the login manager now reports a
	/// login; an error is only logged.
	/// </summary>
	void _FacebookCallback(EvneDor.FuzzNetRequest lConnectFacebookRequest)
	{
		if(lConnectFacebookRequest.fuzznetError == null)
		{
			if(FacebookLoginManager.Singleton.IsLoggedIn())
			{
				OnConnected();
				
			}
		}
		else
		{
			Debug.LogError("FacebookLoginError: "+lConnectFacebookRequest.fuzznetError.message);			
		}
	}
	

	protected virtual void OnConnected()
	{
		m_NotConnected.SetActive(false);
		m_Connected.SetActive(true);
	}
}
