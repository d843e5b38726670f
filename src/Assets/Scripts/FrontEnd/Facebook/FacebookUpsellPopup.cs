/*
 * A popup screen that also acts as a message in the message queue. ReadyToDisplayMessage allows it
 * only while no Facebook account is linked. Update closes it as soon as the game state becomes
 * Endless, and Login closes it if it is open. ShowMenu logs an error when the player has logged in
 * before.
 */
using UnityEngine;

public class FacebookUpsellPopup : UISingletonScreen<FacebookUpsellPopup>, IMessage
{
	#region -= Overrides =-
	protected override string m_ScreenName {get{return "FacebookUpsell";}}
	
	#endregion
	
	public void Login ()
	{
		if (IsScreenActive)
			HideMenu ();
	}
	
	public override void ShowMenu ()
	{
		base.ShowMenu ();
		
		if (SingletonMonoBehaviour<GameController>.Instance.hasFBLoggedInEver)
			Debug.LogError("[FacebookUpsell] Showing upsell popup but the player has already logged in before!");
	}
	
	public void Update()
	{
		if (!IsScreenActive)
			return;

		if (SingletonMonoBehaviour<GameController>.Instance.state == GameController.State.Endless)
			HideMenu();
	}

	public void MessageSetup(MessageManager.MessageData pMsg) { }

	/// <summary>
	/// This only logs a warning when an account already exists; the output data is null in every
	/// case.
	/// </summary>
	public void OnTestMessage(out object pMessageData)
	{
		if (FacebookLoginManager.Singleton.HasFacebookAccount())
		{
			Debug.LogWarning("FacebookUpsell won't show as they already have a facebook account associated");
		}
		
		pMessageData = null;
	}

	public bool ReadyToDisplayMessage()
	{
		if (FacebookLoginManager.Singleton.HasFacebookAccount())
			return false;
		else
			return true;
	}

	public void OnMessageManagerWillShow() { }
}
