/*
 * Runs the screen that opens mystery boxes one after another. OpenMenu or SetType stores the box
 * type in a static field before the screen is shown. ShowMenu then calls MysteryBoxCallback, which
 * moves rendering to the cutscene camera and shows the closed box model for that type.
 * MysteryBoxCollect lowers the box counters, draws and awards a prize, swaps the box model for the
 * prize model and sets mysteryBoxTarget, which makes Update call MysteryBoxUpdate each frame to
 * grow the prize and count up the label. Continue destroys the prize and either loads the next box
 * (Super while super boxes remain, else Standard) or exits and restores the main camera.
 */
using EvneDor.MiderelTrollRace2.StoreItems;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MysteryBoxRewardsPage : UISingletonScreen<MysteryBoxRewardsPage>
{
	public AnimationCurve mysteryBoxScaleAnimation;

	/// <summary>
	/// Length of the prize reveal in seconds; MysteryBoxUpdate divides by it to get animation
	/// progress.
	/// </summary>
	public float kMysteryBoxAnimDuration = 1f;

	public GameObject prizesButton;

	public UIProgressBar tokenProgress;

	public UILabel tokenProgressText;

	public UITexture tokenProgressSprite;

	[SerializeField]
	private GameObject m_CollectButton;

	[SerializeField]
	private GameObject m_ContinueButton;

	[SerializeField]
	private GameObject m_PrizesButton;

	[SerializeField]
	private UILabel m_RewardLabel;

	/// <summary>
	/// Panels recorded by OpenMenu; this is an empty list when the screen opens as a result page.
	/// </summary>
	private List<UIPanel> restorePanels;

	/// <summary>
	/// Reward quantity being revealed; it also acts as the run flag, since Update animates only
	/// while it is above zero, and it is zeroed when the reveal ends or the prize is destroyed.
	/// </summary>
	private int mysteryBoxTarget;

	/// <summary>
	/// Localised format string whose {0} receives the amount and {1} the plural item name.
	/// </summary>
	private string mysteryBoxType;

	private float mysteryBoxAnimRemain;

	private Transform mysteryBoxPrize;

	private MysteryBoxPrizeDistribution.MysteryBoxPrize mysteryBoxReward;

	/// <summary>
	/// Static so OpenMenu and SetType can set it before the instance reads it in
	/// MysteryBoxCallback, and reassigned when the next box is chained.
	/// </summary>
	private static MysteryBoxManager.EMysteryBoxType requestedType;

	/// <summary>
	/// Name of the child under the cutscene box root that holds the closed box model for the
	/// current type.
	/// </summary>
	private string MysteryBoxObjectName;

	protected override string m_ScreenName
	{
		get
		{
			return "MysteryBoxInternal";
		}
	}

	public override void ShowMenu()
	{
		Debug.Log((object)("Showing mystery box, is popup? " + m_Popup));
		tokenProgress.gameObject.SetActive(false);
		UISingletonScreen<MainMenuScreen>.Instance.SetAnimationVariationEnabled(false);
		base.ShowMenu();
		// Runs after base.ShowMenu so the panel is up before the box and cameras are set.
		MysteryBoxCallback();
	}

	public override void HideMenu()
	{
		base.HideMenu();
		UISingletonScreen<MainMenuScreen>.Instance.SetAnimationVariationEnabled(true);
		m_Popup = false;
	}

	/// <summary>
	/// Back acts as whichever of Collect or Continue is visible; during the reveal neither is
	/// active, so Back does nothing.
	/// </summary>
	protected override void BackButton()
	{
		if (m_CollectButton.gameObject.activeSelf)
		{
			MysteryBoxCollect();
		}
		else
		{
			if (!m_ContinueButton.gameObject.activeSelf)
			{
				return;
			}
			MysteryBoxTapToContinue();
		}
	}

	public static void OpenMenu(bool isResultPage = false, MysteryBoxManager.EMysteryBoxType type = MysteryBoxManager.EMysteryBoxType.Standard)
	{
		requestedType = type;
		MysteryBoxRewardsPage component = ((Component)SingletonMonoBehaviour<UI>.Instance.DisplayPanel("MysteryBox", true)).GetComponent<MysteryBoxRewardsPage>();
		if (!isResultPage)
		{
			// Other active panels are disabled and kept, while the MysteryBox panel stays up;
			// result pages skip this step.
			component.restorePanels = SingletonMonoBehaviour<UI>.Instance.GetAndDisableActivePanels("MysteryBox");
		}
		else
		{
			component.restorePanels = new List<UIPanel>();
		}
	}

	public static void SetType(MysteryBoxManager.EMysteryBoxType lType)
	{
		requestedType = lType;
	}

	public void MysteryBoxCallback()
	{
		m_PrizesButton.gameObject.SetActive(true);
		// A type outside these three cases leaves MysteryBoxObjectName holding the previous name.
		switch (requestedType)
		{
		case MysteryBoxManager.EMysteryBoxType.Standard:
			MysteryBoxObjectName = "Mystery_Box";
			break;
		case MysteryBoxManager.EMysteryBoxType.Mini:
			MysteryBoxObjectName = "Mystery_Box_Green";
			break;
		case MysteryBoxManager.EMysteryBoxType.Super:
			MysteryBoxObjectName = "Mystery_Box_Gold";
			break;
		}
		DisplayPanel("MysteryBox", true);
		m_RewardLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("MysteryBox_HitCollect");
		m_ContinueButton.gameObject.SetActive(false);
		m_CollectButton.gameObject.SetActive(true);
		UiInstance.m_MainCameraGO.SetActive(false);
		SingletonMonoBehaviour<CutsceneManager>.Instance.StopCutscene();
		SingletonMonoBehaviour<CutsceneManager>.Instance.CutsceneCameraGameObject = true;
		SingletonMonoBehaviour<CutsceneManager>.Instance.CutsceneCamera.depth = 15f;
		SingletonMonoBehaviour<MiderelController>.Instance.m_CutsceneMysteryBox.SetActive(true);
		// Every child model is hidden first, so only the one box matching the type is visible
		// after the Find below.
		for (int i = 0; i < SingletonMonoBehaviour<MiderelController>.Instance.m_CutsceneMysteryBox.transform.childCount; i++)
		{
			SingletonMonoBehaviour<MiderelController>.Instance.m_CutsceneMysteryBox.transform.GetChild(i).gameObject.SetActive(false);
		}
		SingletonMonoBehaviour<MiderelController>.Instance.m_CutsceneMysteryBox.transform.Find(MysteryBoxObjectName).gameObject.SetActive(true);
		SingletonMonoBehaviour<CameraController>.Instance.CurveWorld = true;
	}

	public void MysteryBoxCollect()
	{
		m_CollectButton.gameObject.SetActive(false);
		m_PrizesButton.gameObject.SetActive(false);
		// Each collect lowers MysteryBoxesCollected by one, and SuperMysteryBoxesCollected by one
		// only while it is above zero.
		if (SingletonMonoBehaviour<MiderelController>.Instance.SuperMysteryBoxesCollected > 0)
		{
			SingletonMonoBehaviour<MiderelController>.Instance.SuperMysteryBoxesCollected--;
		}
		SingletonMonoBehaviour<MiderelController>.Instance.MysteryBoxesCollected--;
		// The prize is drawn and credited to the player before any of its visuals are built.
		mysteryBoxReward = SingletonMonoBehaviour<MysteryBoxManager>.Instance.GenerateRandomPrize(requestedType);
		SingletonMonoBehaviour<MysteryBoxManager>.Instance.RewardPlayerForPrize(mysteryBoxReward);
		Transform closedBox = SingletonMonoBehaviour<MiderelController>.Instance.m_CutsceneMysteryBox.transform.Find(MysteryBoxObjectName);
		GameObject prizeModel = Object.Instantiate(mysteryBoxReward.m_rewardModel);
		// A token prize model holds one child per character; only the child named Token_<current
		// character> is left active.
		if (mysteryBoxReward.m_Id == "MysteryBox_Token")
		{
			for (int i = 0; i < prizeModel.transform.childCount; i++)
			{
				Transform child = prizeModel.transform.GetChild(i);
				if (child.name == string.Format("Token_{0}", SingletonMonoBehaviour<CharacterManager>.Instance.CharacterName))
				{
					child.gameObject.SetActive(true);
				}
				else
				{
					child.gameObject.SetActive(false);
				}
			}
		}
		mysteryBoxPrize = prizeModel.transform;
		Generic.ObjectAttach(mysteryBoxPrize, SingletonMonoBehaviour<MiderelController>.Instance.m_CutsceneMysteryBox.transform);
		closedBox.gameObject.SetActive(false);
		mysteryBoxPrize.gameObject.SetActive(true);
		// Setting a non-zero target here starts the per-frame reveal in Update.
		mysteryBoxTarget = mysteryBoxReward.quantityAwarded;
		mysteryBoxType = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("MysteryBox_Prize");
		// Resetting the timer makes every reveal start from the beginning of the curve.
		mysteryBoxAnimRemain = kMysteryBoxAnimDuration;
		Component component = (Component)SingletonMonoBehaviour<MiderelController>.Instance.m_CutsceneMysteryBox.transform.Find("OpenEffect");
		component.gameObject.SetActive(true);
		component.GetComponent<ParticleSystem>().Play();
	}

	public void MysteryBoxTapToContinue()
	{
		SingletonMonoBehaviour<CutsceneManager>.Instance.StopCutscene();
		MysteryBoxFadeToBlackComplete();
	}

	private void MysteryBoxFadeToBlackComplete()
	{
		// The prize instance was created in MysteryBoxCollect and is destroyed here, so each box
		// gets a fresh model.
		Object.Destroy(mysteryBoxPrize.gameObject);
		mysteryBoxTarget = 0;
		// While boxes remain, the next one opens straight away, as Super if any super boxes are
		// left and otherwise as Standard.
		if (SingletonMonoBehaviour<MiderelController>.Instance.MysteryBoxesCollected > 0)
		{
			tokenProgress.gameObject.SetActive(false);
			if (SingletonMonoBehaviour<MiderelController>.Instance.SuperMysteryBoxesCollected > 0)
			{
				requestedType = MysteryBoxManager.EMysteryBoxType.Super;
			}
			else
			{
				requestedType = MysteryBoxManager.EMysteryBoxType.Standard;
			}
			MysteryBoxCallback();
		}
		else
		{
			MysteryBoxExitCallback();
		}
	}

	public void MysteryBoxExitCallback()
	{
		// CancelInvoke stops any pending Invoke calls on this behaviour before the screen closes.
		CancelInvoke();
		SingletonMonoBehaviour<CutsceneManager>.Instance.StopCutscene();
		UiInstance.m_MainCameraGO.SetActive(true);
		Resources.UnloadUnusedAssets();
		HideMenu();
		SingletonMonoBehaviour<CameraController>.Instance.CurveWorld = false;
	}

	private void MysteryBoxUpdate()
	{
		mysteryBoxAnimRemain -= Time.deltaTime;
		// Progress runs from 0 to 1. For example, with a duration of 1 and 0.25 remaining, the
		// curve is read at 0.75 and that value sets the uniform scale.
		float scale = mysteryBoxScaleAnimation.Evaluate((kMysteryBoxAnimDuration - mysteryBoxAnimRemain) / kMysteryBoxAnimDuration);
		mysteryBoxPrize.localScale = new Vector3(scale, scale, scale);
		// When the reveal ends, the label shows the exact amount, the Continue button appears, and
		// zeroing the target stops Update from calling this method again.
		if (mysteryBoxAnimRemain <= 0f)
		{
			mysteryBoxAnimRemain = 0f;
			m_RewardLabel.text = string.Format(mysteryBoxType, mysteryBoxTarget, SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisationPlural(mysteryBoxReward.m_Id, mysteryBoxTarget));
			if (mysteryBoxReward.m_Id == "MysteryBox_Token")
			{
				EvneDor.Store.Core.StoreItem nextUnlock = NextUnlockItem();
				if (nextUnlock != null)
				{
					int tokens = 0;
					SingletonMonoBehaviour<User>.Instance.GetSetting(string.Format("Tokens_{0}", SingletonMonoBehaviour<CharacterManager>.Instance.CharacterName), out tokens);
					tokenProgress.gameObject.SetActive(true);
					// Fill is owned tokens over the cost of the next unlock. For example, 30
					// tokens against a cost of 120 gives 0.25 and the text "30/120".
					tokenProgress.value = (float)tokens / (float)((TokenPackage)nextUnlock.Costs[0]).Tokens;
					tokenProgressText.text = $"{tokens}/{((TokenPackage)nextUnlock.Costs[0]).Tokens}";
					Texture2D unlockTexture = Resources.Load<Texture2D>(nextUnlock.GetClothingItemTexturePath(SingletonMonoBehaviour<CharacterManager>.Instance.CharacterIndex));
					tokenProgressSprite.mainTexture = unlockTexture;
				}
			}
			else
			{
				tokenProgress.gameObject.SetActive(false);
			}
			mysteryBoxTarget = 0;
			m_ContinueButton.gameObject.SetActive(true);
			return;
		}
		int shownAmount = mysteryBoxTarget;
		// Amounts above 10 count up over the reveal. For example, a target of 100 with 0.4 of a
		// 1-second duration left shows 100 × 0.6 = 60; amounts of 10 or less are shown whole at
		// once.
		if (mysteryBoxTarget > 10)
		{
			shownAmount = (int)Mathf.Lerp(0f, mysteryBoxTarget, 1f - mysteryBoxAnimRemain / kMysteryBoxAnimDuration);
		}
		m_RewardLabel.text = string.Format(mysteryBoxType, shownAmount, SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisationPlural(mysteryBoxReward.m_Id, shownAmount));
		if (mysteryBoxReward.m_Id == "MysteryBox_Token")
		{
			EvneDor.Store.Core.StoreItem nextUnlock = NextUnlockItem();
			if (nextUnlock != null)
			{
				int tokens = 0;
				SingletonMonoBehaviour<User>.Instance.GetSetting(string.Format("Tokens_{0}", SingletonMonoBehaviour<CharacterManager>.Instance.CharacterName), out tokens);
				tokenProgress.gameObject.SetActive(true);
				tokenProgress.value = (float)tokens / (float)((TokenPackage)nextUnlock.Costs[0]).Tokens;
				tokenProgressText.text = $"{tokens}/{((TokenPackage)nextUnlock.Costs[0]).Tokens}";
				Texture2D unlockTexture = Resources.Load<Texture2D>(nextUnlock.GetClothingItemTexturePath(SingletonMonoBehaviour<CharacterManager>.Instance.CharacterIndex));
				tokenProgressSprite.mainTexture = unlockTexture;
			}
		}
		else
		{
			tokenProgress.gameObject.SetActive(false);
		}
	}

	public void OpenPrizePanel()
	{
		UISingletonScreen<MysteryBoxPrizePopup>.Instance.ShowMenu();
	}

	public void Update()
	{
		if (IsScreenActive && mysteryBoxTarget > 0)
		{
			MysteryBoxUpdate();
		}
	}

	/// <summary>
	/// Returns the cheapest enabled item, across all storefronts, whose first cost is a token
	/// package, that fits the current character and that is not yet bought; it returns null when
	/// there is no storefront list or no such item.
	/// </summary>
	public EvneDor.Store.Core.StoreItem NextUnlockItem()
	{
		if (SingletonMonoBehaviour<StoreManager>.Instance.StoreFrontList == null)
		{
			return null;
		}
		return SingletonMonoBehaviour<StoreManager>.Instance.StoreFrontList.SelectMany((EvneDor.Store.Core.StoreFront lStoreFront) => from lItem in lStoreFront.Items
				where lItem.ItemEnabled && lItem.Costs.Length != 0 && lItem.Costs[0] is TokenPackage && lItem.CheckCharacter(SingletonMonoBehaviour<CharacterManager>.Instance.CharacterName) && !SingletonMonoBehaviour<User>.Instance.CheckPurchase(lItem.ItemId)
				select lItem)
			.OrderBy((EvneDor.Store.Core.StoreItem lItem) => ((TokenPackage)lItem.Costs[0]).Tokens)
			.ToArray()
			.FirstOrDefault();
	}
}
