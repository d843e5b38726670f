using UnityEngine;
using System;

public class FacebookLoginManager : MonoBehaviour
{
	public string facebookAppId = "";
	[System.NonSerialized]
	public string facebookConnectedUserId = "";
	[System.NonSerialized]
	public string facebookConnectedAuthToken = "";
	public string fuzznetFacebookLoginUrl = "http://login.example:5000";

	EvneDor.BasicFuzzNetter _fuzznet;

	UI.WaitBackButtonPressedDelegate cancelButtonCallback;
	public static FacebookLoginManager Singleton { get; private set; }
	public string facebookUsername
	{
		get { return PlayerPrefs.GetString ("FacebookName", ""); }
	}

	public static bool IsInitialized { get; private set; }

	void Awake ()
	{
		// Reset on every Awake, including instances that do not become the singleton.
		IsInitialized = false;										// Flagging initialisation failure by default

		facebookConnectedUserId = null;
		facebookConnectedAuthToken = null;


		// The first instance keeps the slot. Later instances stay alive but never replace it.
		if (Singleton == null)
		{
			Singleton = this;
			// DontDestroyOnLoad applies only to root objects, so a nested instance lives and dies
			// with its parent.
			if (this.transform == this.transform.root)						// Don't destroy a prefab that is parented under another GO as we don't want it to become orphaned
			{
				DontDestroyOnLoad (this.gameObject);							// Remain present for all levels
			}
		}
	}

	public bool IsLoggedIn()
	{
		return !String.IsNullOrEmpty (this.facebookConnectedAuthToken);
	}

	// Note that having a Facebook account doesn't indicate that we have linked it to the server
	public bool HasFacebookAccount()
	{
		string last_user_id = PlayerPrefs.GetString ("FacebookUserId");
		// The stored value "none" counts as no account, the same as empty.
		return (!String.IsNullOrEmpty (last_user_id) && last_user_id != "none");
	}
}
