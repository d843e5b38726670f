/*
 * A gift box screen with two modes. In Give mode the player opens a collected gift box, which
 * rolls a random prize that can be sent to a friend through GiftBoxGive and GiftTheGift, or
 * skipped; the screen re-arms while GiftBoxesCollected stays above zero. In Receive mode it is
 * shown with a gift bulletin, looks up the prize by the bulletin's gift type, marks the bulletin
 * read and rewards the player. Opening swaps the cutscene gift box for the prize model, which
 * Update scales while counting the quantity up in the header.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using EvneDor;
using EvneDor.MiderelTrollRace2.Gifting;

public class GiftBoxPage : UISingletonScreen<GiftBoxPage>
{
	/// <summary>
	/// Evaluated with progress from 0 to 1 to give the prize model's uniform scale.
	/// </summary>
	public AnimationCurve mysteryBoxScaleAnimation;
	/// <summary>
	/// Its position and rotation are copied onto the character each time the menu is shown.
	/// </summary>
	public Transform CharacterHackTransform;

	[SerializeField] private UILabel m_HeaderLabel;
	[SerializeField] private GameObject m_FriendPanel;
	[SerializeField] private UITexture m_FriendTexture;
	[SerializeField] private UILabel m_FriendName;

	[Header("-= Give Mode Buttons =-")]
	[SerializeField] private GameObject m_GiveButtonGroup;
	[SerializeField] private GameObject m_GiveOpenButton;
	[SerializeField] private GameObject m_GiftButton;
	[SerializeField] private GameObject m_SkipButton;

	[Header("-= Receive Mode Buttons =-")]
	[SerializeField] private GameObject m_ReceiveButtonGroup;
	[SerializeField] private GameObject m_ReceiveOpenButton;
	[SerializeField] private GameObject m_ContinueButton;

	/// <summary>
	/// Points at the Give or the Receive open button; ShowMenu sets it before SetupGifting and
	/// OpenPressed use it.
	/// </summary>
	private GameObject m_OpenButton;

	//local
	int 								mysteryBoxTarget;
	/// <summary>
	/// Length in seconds of the scale and count-up animation; Update divides by it, so it must be
	/// above zero.
	/// </summary>
	public float 						kMysteryBoxAnimDuration = 1f;
	/// <summary>
	/// Seconds left in the current animation, reset in OpenPressed.
	/// </summary>
	float 								mysteryBoxAnimRemain;
	Transform 							mysteryBoxPrize;
	string 								mysteryBoxType;
	/// <summary>
	/// Null until a box is opened; SkipPressed uses this to tell whether the box was opened.
	/// </summary>
	MysteryBoxPrizeDistribution.MysteryBoxPrize mysteryBoxReward;
	GiftingMode m_Mode;
	/// <summary>
	/// Set only by the bulletin overload of ShowMenu, and cleared after opening and on hide.
	/// </summary>
	GiftBulletin m_RecievingData;
	/// <summary>
	/// Called with true when the receiver presses continue.
	/// </summary>
	Action<bool> m_GiftRecieveCallback;

	#region Face and Profile Pic YOINK
	private Texture2D m_LoadedProfilePic;
	private static Texture2D m_StaticTempTexture = default(Texture2D);
	#endregion

	#region -= Overrides =-
	protected override string m_ScreenName {get{return "GiftBoxInternal";}}

	public override void ShowMenu()
	{
		ShowMenu (GiftingMode.Give);
	}

	protected override void BackButton()
	{
		SkipPressed ();
	}

	#endregion
	public void ShowMenu(GiftingMode lMode = GiftingMode.Give)
	{
		// Only Receive mode is treated as a popup.
		m_Popup = lMode == GiftingMode.Recieve;
		base.ShowMenu ();
		m_ContinueButton.SetActive (false);

		m_Mode = lMode;
		if (m_Mode == GiftingMode.Give)
		{
			m_FriendPanel.SetActive(false);
			m_SkipButton.SetActive (true);
			m_ReceiveButtonGroup.SetActive (false);
			m_GiveButtonGroup.SetActive(true);
			m_OpenButton = m_GiveOpenButton;
		}
		else
		{
			m_ReceiveButtonGroup.SetActive (true);
			m_GiveButtonGroup.SetActive(false);
			m_FriendPanel.SetActive(true);
			m_SkipButton.SetActive (false);
			// Receive mode reads m_RecievingData here, so it must be set beforehand, as the
			// bulletin overload does.
			StartCoroutine(LoadSocialNetworkProfilePictureAsync( m_RecievingData.Sender.ImageUrl, m_FriendTexture, m_RecievingData.Sender.DisplayName ));
			m_FriendName.text = m_RecievingData.Sender.DisplayName;
			m_OpenButton = m_ReceiveOpenButton;
		}
		SingletonMonoBehaviour< MiderelController >.Instance.m_MiderelTransform.position	= CharacterHackTransform.position;
		SingletonMonoBehaviour< MiderelController >.Instance.m_MiderelTransform.rotation	= CharacterHackTransform.rotation;
		SetupGifting();
	}


	/// <summary>
	/// The data and callback are stored before the mode switch because the Receive branch of
	/// ShowMenu reads them straight away.
	/// </summary>
	public void ShowMenu(GiftBulletin lGiftBulletin, Action<bool> lCallback)
	{
		m_GiftRecieveCallback = lCallback;
		m_RecievingData = lGiftBulletin;
		ShowMenu (GiftingMode.Recieve);
	}

	public override void HideMenu()
	{
		base.HideMenu ();
		// Clearing these stops a later show from reusing an old bulletin or calling an old
		// callback.
		m_GiftRecieveCallback = null;
		m_RecievingData = null;
	}

	public void GiftTheGift(EvneDor.Leaderboards.Standard.LeaderboardEntry entry)
	{	


		// Gift type and quantity come from the opened prize, so this needs OpenPressed to have run
		// first.
		SendGift lGiftReq = new SendGift ()
		{
			GiftType = mysteryBoxReward.m_Id,
			Quantity = mysteryBoxReward.quantityAwarded,
			TargetIdentifier = entry.User.Identifier,
			fuzznetRequestCompleteCallback = delegate(FuzzNetRequest lReq) {
				// A server error only logs a metric; the screen stays open.
				if (lReq.fuzznetError != null)
				{
					BrivaRo.Metrics.MetricsManager.LogEvent ("Social", "Gifting", new System.Collections.Generic.Dictionary<string, object> { { "status", "server_error" }, { "message", lReq.fuzznetError.message } });
				}
				else
				{
					SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore (Mission.EObjectiveType.k_sendGifts, 1);
					BrivaRo.Metrics.MetricsManager.LogEvent ("Social", "Gifting", new System.Collections.Generic.Dictionary<string, object> { { "status", "gifted" }, { "gift", mysteryBoxReward.m_Id }, { "quantity", mysteryBoxReward.quantityAwarded.ToString () } });
					// The confirmation message closes the whole screen through
					// MysteryBoxExitCallback once it is dismissed.
					UISingletonScreen<Message>.Instance.DisplaySimpleMessage(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.GiftSent.ToString()),
					                                                         string.Format (SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.GiftSentMessage.ToString()), entry.User.DisplayName),
					                                                         MysteryBoxExitCallback,
					                                                         null);
				}
			}
		};
		
		GameController.Instance.selnoRelter.Send(lGiftReq, new EvneDor.BasicFuzzNetter.Options(){
			networkErrorAsFuzzNetError = true
		});
	}

	/// <summary>
	/// Arms the screen for one box: it clears the previous prize, shows the open button and sets up
	/// the cutscene camera and gift box model. It runs on each show and again between boxes in Give
	/// mode.
	/// </summary>
	public void SetupGifting() {
		mysteryBoxReward 					= null;
		m_GiftButton.SetActive (false);
		m_OpenButton.SetActive (true);

		if (m_Mode == GiftingMode.Give) {
			m_HeaderLabel.text = SingletonMonoBehaviour< LocalisationManager >.Instance.GetLocalisation("LuckyGiftDesc");
			m_ContinueButton.SetActive (false);
		} else {
			m_HeaderLabel.text = SingletonMonoBehaviour< LocalisationManager >.Instance.GetLocalisation("GiftReceivedMessage");
			m_ContinueButton.SetActive (false);
			m_SkipButton.SetActive(false);
		}


		// enable mystery box
		// NOTE Disabled cutscene UI camera to prevent a massive flickering when the mystery box appear...
		// 		...but prevent skybox to appear now.
		UiInstance.m_MainCameraGO.SetActive(false);

		// Fix slemmy camera
		SingletonMonoBehaviour<CutsceneManager>.Instance.StopCutscene();
		SingletonMonoBehaviour<CutsceneManager>.Instance.CutsceneCameraGameObject = true;
		SingletonMonoBehaviour<CutsceneManager>.Instance.CutsceneCamera.depth = 15f;


		SingletonMonoBehaviour< MiderelController >.Instance.m_CutsceneMysteryBox.SetActive(true);
		
		// disable all mystery boxes prefabs
		for(int i = 0; i < SingletonMonoBehaviour< MiderelController >.Instance.m_CutsceneMysteryBox.transform.childCount; i++) {
			SingletonMonoBehaviour< MiderelController >.Instance.m_CutsceneMysteryBox.transform.GetChild(i).gameObject.SetActive(false);
		}
		
		// enable gift box
		SingletonMonoBehaviour< MiderelController >.Instance.m_CutsceneMysteryBox.transform.Find("GiftBox").gameObject.SetActive(true);
		SingletonMonoBehaviour<CameraController>.Instance.CurveWorld = true;
	}

	/// <summary>
	/// Downloads a profile picture into the target texture; a null url ends the coroutine at once,
	/// and download errors are only logged.
	/// </summary>
	public IEnumerator LoadSocialNetworkProfilePictureAsync(string url, UITexture texture, string displayName)
	{
		if (url==null){
			yield break;    
		}
		
		WWW getImageWWW = new WWW( url );
		yield return getImageWWW;
		if (string.IsNullOrEmpty(getImageWWW.error) == false)
		{
			// It will sometimes fail on android, so don't raise exceptions.
			MoonBug.Log("[UI] Error downloading image at url:" + url + "  error: " + getImageWWW.error, false);
		}
		else 
		{
			m_StaticTempTexture						= getImageWWW.textureNonReadable; // GL limitations... we cannot use the readable one.
			m_StaticTempTexture.name				= "www_image_"+displayName;
			
			// The pixels are loaded into a new RGB565 texture without mipmaps, and the temporary
			// download texture is destroyed afterwards.
			m_LoadedProfilePic						= new Texture2D(m_StaticTempTexture.width,m_StaticTempTexture.height,TextureFormat.RGB565,false);
			m_LoadedProfilePic.name					= "ProfilePic_"+displayName;
			getImageWWW.LoadImageIntoTexture(m_LoadedProfilePic);

			texture.mainTexture = m_LoadedProfilePic;

			// Then destroy any temps.
			DestroyImmediate(m_StaticTempTexture);
		}
		
		// The request is disposed whether or not the download succeeded.
		getImageWWW.Dispose();
	}

	public void OpenPressed() {

		m_OpenButton.SetActive(false);

		// assign mystery box reward
		if (m_Mode == GiftingMode.Give) {
			// In Give mode the box is used up when it is opened; SkipPressed uses up unopened
			// boxes instead.
			SingletonMonoBehaviour< MiderelController >.Instance.GiftBoxesCollected--;
		 	mysteryBoxReward 	= SingletonMonoBehaviour< MysteryBoxManager >.Instance.GenerateRandomPrize(MysteryBoxManager.EMysteryBoxType.Gift);
		}
		else {
			mysteryBoxReward = null;
			// Lookup the prize from our server request
			List<MysteryBoxPrizeDistribution.MysteryBoxPrize> lPrizes = SingletonMonoBehaviour<MysteryBoxManager>.Instance.giftMysteryBox.m_rarities [0].prizes;
			for(int i = 0; i < lPrizes.Count; i ++){
				if(lPrizes[i].m_Id == m_RecievingData.GiftType){
					mysteryBoxReward = lPrizes[i];
					mysteryBoxReward.quantityAwarded = m_RecievingData.Quantity;
					break;
				}
			}


			// This is the act of 'Opening the gift', once we start the scaling animation, mark it as collected on the server and enable the reward
			EvneDor.Bulletin.Core.MarkBulletinsAsRead lReq = new EvneDor.Bulletin.Core.MarkBulletinsAsRead (){
				Identifiers = new string[]{m_RecievingData.Identifier}
			};
			// The mark-as-read request is sent without a completion callback, and the reward is
			// granted locally straight away.
			GameController.Instance.selnoRelter.Send(lReq);
			SingletonMonoBehaviour<MysteryBoxManager>.Instance.RewardPlayerForPrize(mysteryBoxReward);

			m_RecievingData = null;
		}


		// show prize
		GameObject lObj = (GameObject)GameObject.Instantiate(mysteryBoxReward.m_rewardModel);
		mysteryBoxPrize = lObj.transform;

		Transform lGiftBoxTransform = SingletonMonoBehaviour< MiderelController >.Instance.m_CutsceneMysteryBox.transform.Find("GiftBox");

		Generic.ObjectAttach(mysteryBoxPrize, SingletonMonoBehaviour< MiderelController >.Instance.m_CutsceneMysteryBox.transform);
		lGiftBoxTransform.gameObject.SetActive(false);
		mysteryBoxPrize.gameObject.SetActive(true);


		//Set stage for animations.
		mysteryBoxTarget 					= mysteryBoxReward.quantityAwarded;
		mysteryBoxType						= SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("MysteryBox_Prize");
		mysteryBoxAnimRemain 				= kMysteryBoxAnimDuration;
		
		// show particles
		Component comp									= SingletonMonoBehaviour< MiderelController >.Instance.m_CutsceneMysteryBox.transform.Find("OpenEffect");
		comp.gameObject.SetActive(true);
		comp.GetComponent<ParticleSystem>().Play();
	}

	/// <summary>
	/// Hands the prize to the give screen; only a true result from it ends this box.
	/// </summary>
	public void GiftPressed () {
		UISingletonScreen<GiftBoxGive>.Instance.SetGiftingCallback( _GiftSendCallback );
		UISingletonScreen<GiftBoxGive>.Instance.Display ( mysteryBoxReward );
	}

	void _GiftSendCallback(bool lDidSend)
	{
		if (lDidSend)
			MysteryBoxFadeToBlackComplete ();
	}

	public void SkipPressed()
	{
		// An unopened box is used up here, so each box lowers GiftBoxesCollected once whether it
		// is opened or skipped. With 2 boxes, open makes 1, skip re-arms; open makes 0, skip
		// exits.
		if (m_Mode == GiftingMode.Give) {
			if (mysteryBoxReward == null)
				SingletonMonoBehaviour< MiderelController >.Instance.GiftBoxesCollected--;

			if (mysteryBoxReward != null)
				BrivaRo.Metrics.MetricsManager.LogEvent ("Social", "Gifting", new System.Collections.Generic.Dictionary<string, object> { { "status", "skipped" }, { "gift", mysteryBoxReward.m_Id }, { "quantity", mysteryBoxReward.quantityAwarded.ToString () } });
			else
				BrivaRo.Metrics.MetricsManager.LogEvent ("Social", "Gifting", new System.Collections.Generic.Dictionary<string, object> { { "status", "gifted" }, { "gift", "Unknown" }, { "quantity", "Unknown" } });
		}
		MysteryBoxFadeToBlackComplete ();
	}

	/// <summary>
	/// Receive mode path, also used by BackButton through SkipPressed. It lowers the box count and
	/// reports success before closing.
	/// </summary>
	public void RewardContinuePressed()
	{
		SingletonMonoBehaviour< MiderelController >.Instance.GiftBoxesCollected--;
		if ( m_GiftRecieveCallback != null )
			m_GiftRecieveCallback(true);
		
		SkipPressed ();
	}

	private void MysteryBoxFadeToBlackComplete()
	{
		// Do null checks to prevent exception if users skips too fast
		if (mysteryBoxPrize != null)
		{
			Destroy(mysteryBoxPrize.gameObject);
		}
		// Zeroing the target stops Update from touching the destroyed prize.
		mysteryBoxTarget						= 0;



		// Give mode shows the next box while any remain; otherwise the screen exits.
		if(m_Mode == GiftingMode.Give && SingletonMonoBehaviour< MiderelController >.Instance.GiftBoxesCollected > 0)
			SetupGifting();
		else
			MysteryBoxExitCallback();
	}
	
	//================================================
	public void MysteryBoxExitCallback()
	{
		// Cancel any remaining invokes on the coroutine
		CancelInvoke();
		
		// Stop the cutscene
		SingletonMonoBehaviour<CutsceneManager>.Instance.StopCutscene();
		
		// Re-enable the cutscene UI camera
		UiInstance.m_MainCameraGO.SetActive(true);
		
		// Unload unused assets in the background
		Resources.UnloadUnusedAssets();
		
		// Reset the curveworld status to the default configuration
		SingletonMonoBehaviour<CameraController>.Instance.CurveWorld = false;

		// HideMenu also clears the bulletin data and callback.
		HideMenu ();
	}

	public void Update()
	{
		if(IsScreenActive && mysteryBoxTarget > 0) {
			mysteryBoxAnimRemain 			-= Time.deltaTime;

			// Progress is elapsed time over duration; with a duration of 1 and 0.25 seconds left,
			// the curve is sampled at 0.75.
			float scaleLerp 				= mysteryBoxScaleAnimation.Evaluate((kMysteryBoxAnimDuration-mysteryBoxAnimRemain) / kMysteryBoxAnimDuration);
			mysteryBoxPrize.localScale				= new Vector3(scaleLerp, scaleLerp, scaleLerp);

			// On finishing, the final quantity is shown, the target is zeroed to stop the
			// animation, and the button for the current mode appears.
			if(mysteryBoxAnimRemain <= 0) {
				mysteryBoxAnimRemain				= 0;
				m_HeaderLabel.text					= string.Format(mysteryBoxType, mysteryBoxTarget, SingletonMonoBehaviour< LocalisationManager >.Instance.GetLocalisationPlural(mysteryBoxReward.m_Id, mysteryBoxTarget));
				mysteryBoxTarget					= 0;

				if (m_Mode == GiftingMode.Give)
					m_GiftButton.SetActive(true);
				else
					m_ContinueButton.SetActive(true);

			}
			else {
				int lLerpedValue	= mysteryBoxTarget;
				// Quantities above 10 count up from 0; with a target of 100 and 0.4 of 1 second
				// left, the header shows (int)60 = 60. Quantities of 10 or fewer show the final
				// value throughout.
				if(mysteryBoxTarget > 10)
					lLerpedValue	= (int)Mathf.Lerp (0, mysteryBoxTarget, 1f - mysteryBoxAnimRemain / kMysteryBoxAnimDuration);

				m_HeaderLabel.text				= string.Format(mysteryBoxType, lLerpedValue
				                                                ,SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisationPlural(mysteryBoxReward.m_Id, lLerpedValue) );
			}
		}
	}

	#region -= Boxes =-
	/// <summary>
	/// Chooses between sending a freshly opened box to a friend and opening a gift received from
	/// one.
	/// </summary>
	public enum GiftingMode
	{
		Give,
		Recieve
	}
	#endregion
}
