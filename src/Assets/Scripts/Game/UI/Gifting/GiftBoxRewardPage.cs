/*
 * Shows received gift bulletins one at a time in a mystery-box cutscene, awarding each prize and
 * animating its reveal. OpenMenu stores the list and resets the index before showing the panel,
 * and OnEnable schedules MysteryBoxCallback, which sets the labels and sender details and switches
 * to the cutscene camera with the gift box showing. MysteryBoxCollect awards the current gift,
 * sends a read request for its bulletin, advances the index and spawns the prize model; Update
 * then runs MysteryBoxUpdate while mysteryBoxTarget is positive. Continuing destroys the prize and
 * either sets up the next gift or exits, and the exit hides the page, which removes the shown
 * gifts from the bulletin manager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EvneDor;
using EvneDor.Bulletin.Core;
using EvneDor.MiderelTrollRace2.Gifting;

public class GiftBoxRewardPage : UIScreen
{
    public UILabel rewardCount;
    public UILabel senderName;
    public UITexture senderAvatar;
    public AnimationCurve mysteryBoxScaleAnimation;
    /// <summary>
    /// Length of the prize reveal in seconds; MysteryBoxUpdate divides by it to get the animation
    /// progress.
    /// </summary>
    public float kMysteryBoxAnimDuration = 1.0f;

    /// <summary>
    /// Gifts shown in order; set by OpenMenu and nulled by HideMenu.
    /// </summary>
    private List<GiftBulletin> currentGifts;
    /// <summary>
    /// Index of the gift on display; MysteryBoxCollect increments it, so after the last collect it
    /// equals currentGifts.Count.
    /// </summary>
    private int currentGiftIndex = 0;
    /// <summary>
    /// Quantity being revealed; Update only animates while this is positive, so zeroing it stops
    /// the reveal.
    /// </summary>
    private int mysteryBoxTarget = 0;
    /// <summary>
    /// Seconds left in the reveal, counting down from kMysteryBoxAnimDuration to zero.
    /// </summary>
    private float mysteryBoxAnimRemain = 0f;
    private Transform mysteryBoxPrize;
    private string mysteryBoxType;
    private MysteryBoxPrizeDistribution.MysteryBoxPrize mysteryBoxReward;
    private Texture2D m_LoadedProfilePic;
    /// <summary>
    /// Static, so every instance shares one temporary download texture.
    /// </summary>
    private static Texture2D m_StaticTempTexture;

    public override void OnEnable()
    {
        base.OnEnable();

        UISingletonScreen<MainMenuScreen>.Instance.HideMenu();
        // The first gift's setup runs through MysteryBoxCallback invoked by name, so renaming that
        // method breaks it silently.
        this.InvokeFrameFF("MysteryBoxCallback", 3);

        // The back button stays disabled while the page is up; OnDisable turns it back on.
        SingletonMonoBehaviour<GameController>.Instance.BackButtonEnabled = false;
    }

    /// <summary>
    /// Undoes OnEnable: back button and main menu come back and the frontend character is
    /// refreshed.
    /// </summary>
    private void OnDisable()
    {
        SingletonMonoBehaviour<GameController>.Instance.BackButtonEnabled = true;
        UISingletonScreen<MainMenuScreen>.Instance.ShowMenu();
        SingletonMonoBehaviour<UI>.Instance.FrontendCharacterUpdate();
    }

    protected override string m_ScreenName
    {
        get
        {
            return "GiftBoxReward";
        }
    }

    /// <summary>
    /// gifts must be non-empty, since MysteryBoxCallback indexes currentGifts[currentGiftIndex] at
    /// once; lShowCount false hides the counter label.
    /// </summary>
    public static void OpenMenu(List<GiftBulletin> gifts, bool lShowCount = true)
    {
        GiftBoxRewardPage target = SingletonMonoBehaviour<UI>.Instance.GetPanel("GiftBoxReward").GetComponent<GiftBoxRewardPage>();

        target.currentGifts = gifts;
        target.currentGiftIndex = 0;
        target.rewardCount.gameObject.SetActive(lShowCount);
        target.ShowMenu();
    }

    /// <summary>
    /// Every gift on this page is removed from BulletinManager.giftList, collected or not, and
    /// state is cleared so the next OpenMenu starts fresh.
    /// </summary>
    public override void HideMenu()
    {
        if (currentGifts != null)
        {
            for (int i = 0; i < currentGifts.Count; i++)
                SingletonMonoBehaviour<BulletinManager>.Instance.giftList.Remove(currentGifts[i]);
        }
        currentGifts = null;
        currentGiftIndex = 0;
        base.HideMenu();
    }

    public void MysteryBoxCallback()
    {
        //Update the text
        UILabel label = GetLabel("ManagedLabel GiftBoxRewardReward");
        label.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("GiftReceivedMessage");

        //Toggle the window buttons
        GetSprite("ManagedSprite GiftBoxReward TapContinue").gameObject.SetActive(false);
        GetSprite("ManagedSprite GiftBoxRewardCollect Reward").gameObject.SetActive(true);
        // The counter is 1-based: index 0 of 3 gifts formats x_of_y with 1 and 3.
        rewardCount.text = string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.x_of_y.ToString()), currentGiftIndex + 1, currentGifts.Count);

        // Without a sender the localized AnOldFriend_Title is shown and no download starts, so
        // senderAvatar keeps its previous texture.
        if (currentGifts[currentGiftIndex].Sender != null)
        {
            senderName.text = currentGifts[currentGiftIndex].Sender.DisplayName;
            StartCoroutine(LoadSocialNetworkProfilePictureAsync(currentGifts[currentGiftIndex].Sender.ImageUrl, senderAvatar, senderName.text));
        }
        else
            senderName.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.AnOldFriend_Title.ToString());

        // The main camera is turned off and the cutscene camera drawn at depth 15;
        // MysteryBoxExitCallback turns the main camera back on.
        UiInstance.m_MainCameraGO.SetActive(false);
        SingletonMonoBehaviour<CutsceneManager>.Instance.StopCutscene();
        SingletonMonoBehaviour<CutsceneManager>.Instance.CutsceneCameraGameObject = true;
        SingletonMonoBehaviour<CutsceneManager>.Instance.CutsceneCamera.depth = 15;

        SingletonMonoBehaviour<MiderelController>.Instance.m_CutsceneMysteryBox.SetActive(true);
        // Only the StarburstMysteryBox child stays enabled; GiftBox, switched off by this loop if
        // it is a direct child, is switched back on next.
        for (int i = 0; i < SingletonMonoBehaviour<MiderelController>.Instance.m_CutsceneMysteryBox.transform.childCount; i++)
            if (SingletonMonoBehaviour<MiderelController>.Instance.m_CutsceneMysteryBox.transform.GetChild(i).name == "StarburstMysteryBox")
                SingletonMonoBehaviour<MiderelController>.Instance.m_CutsceneMysteryBox.transform.GetChild(i).gameObject.SetActive(true);
            else
                SingletonMonoBehaviour<MiderelController>.Instance.m_CutsceneMysteryBox.transform.GetChild(i).gameObject.SetActive(false);

        SingletonMonoBehaviour<MiderelController>.Instance.m_CutsceneMysteryBox.transform.Find("GiftBox").gameObject.SetActive(true);

        SingletonMonoBehaviour<CameraController>.Instance.CurveWorld = true;

    }

    /// <summary>
    /// Downloads the image and copies it into a new RGB565 texture without mipmaps that is assigned
    /// to the target. A null url ends at once; an error is logged and the texture is left
    /// unchanged; the request is disposed in both non-null cases.
    /// </summary>
    public IEnumerator LoadSocialNetworkProfilePictureAsync(string url, UITexture texture, string displayName)
    {
        if (url == null) yield break;
        WWW getImageWWW = new WWW(url);
        yield return getImageWWW;

        if (!String.IsNullOrEmpty(getImageWWW.error))
        {
            MoonBug.Log("[UI] Error downloading image at url:" + url + "  error: " + getImageWWW.error);
        }
        else
        {
            m_StaticTempTexture = getImageWWW.textureNonReadable;
            m_StaticTempTexture.name = "www_image_" + displayName;

            m_LoadedProfilePic = new Texture2D(m_StaticTempTexture.width, m_StaticTempTexture.height, TextureFormat.RGB565, false);
            m_LoadedProfilePic.name = "ProfilePic_" + displayName;
            getImageWWW.LoadImageIntoTexture(m_LoadedProfilePic);

            texture.mainTexture = m_LoadedProfilePic;

            // The decoded download texture is only needed to size the copy, so it is destroyed
            // right after.
            DestroyImmediate(m_StaticTempTexture);
        }
        getImageWWW.Dispose();
    }

    /// <summary>
    /// The prize is matched by GiftType against the first rarity tier of the gift mystery box; the
    /// matched prize's quantityAwarded is overwritten with the gift's Quantity.
    /// </summary>
    public void MysteryBoxCollect()
    {
        GetSprite("ManagedSprite GiftBoxRewardCollect Reward").gameObject.SetActive(false);
        mysteryBoxReward = null;

        var listOfPrizes = SingletonMonoBehaviour<MysteryBoxManager>.Instance.giftMysteryBox.m_rarities[0].prizes;
        for (int i = 0; i < listOfPrizes.Count; i++)
            if (listOfPrizes[i].m_Id == currentGifts[currentGiftIndex].GiftType)
            {
                mysteryBoxReward = listOfPrizes[i];
                mysteryBoxReward.quantityAwarded = currentGifts[currentGiftIndex].Quantity;
                break;
            }

        MarkBulletinsAsRead req = new MarkBulletinsAsRead()
        {
            Identifiers = new[] { currentGifts[currentGiftIndex].Identifier }
        };
        // The read request goes out before the prize match is checked, so a gift with no matching
        // prize is still marked read.
        SingletonMonoBehaviour<GameController>.Instance.selnoRelter.Send(req);

        // Advancing here is what lets MysteryBoxFadeToBlackComplete decide between the next gift
        // and exit.
        currentGiftIndex++;

        // No matching prize: the reveal is skipped and flow moves to the next gift or the exit.
        if (mysteryBoxReward == null)
        {
            MysteryBoxFadeToBlackComplete();
            return;
        }

        SingletonMonoBehaviour<MysteryBoxManager>.Instance.RewardPlayerForPrize(mysteryBoxReward);

        Transform box = SingletonMonoBehaviour<MiderelController>.Instance.m_CutsceneMysteryBox.transform.Find("GiftBox");
        GameObject prizeObject = (GameObject)Instantiate(mysteryBoxReward.m_rewardModel);
        mysteryBoxPrize = prizeObject.transform;
        // The prize model is parented under the cutscene box and the closed GiftBox is hidden in
        // its place.
        Generic.ObjectAttach(mysteryBoxPrize, SingletonMonoBehaviour<MiderelController>.Instance.m_CutsceneMysteryBox.transform);
        box.gameObject.SetActive(false);
        mysteryBoxPrize.gameObject.SetActive(true);
        // Setting a positive target starts the Update-driven reveal; a quantity of zero or less
        // leaves the reveal idle and the TapContinue sprite hidden.
        mysteryBoxTarget = mysteryBoxReward.quantityAwarded;
        // Used as a format string taking the amount and the plural prize name.
        mysteryBoxType = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("MysteryBox_Prize");
        mysteryBoxAnimRemain = kMysteryBoxAnimDuration;

        Transform effect = SingletonMonoBehaviour<MiderelController>.Instance.m_CutsceneMysteryBox.transform.Find("OpenEffect");
        effect.gameObject.SetActive(true);
        effect.GetComponent<ParticleSystem>().Play();
    }

    public void MysteryBoxTapToContinue()
    {
        SingletonMonoBehaviour<CutsceneManager>.Instance.StopCutscene();
        MysteryBoxFadeToBlackComplete();
    }

    /// <summary>
    /// Destroys the spawned prize and zeroes the target so Update stops, then picks the next step:
    /// with 2 gifts, after the second collect the index is 2, not below 2, so it exits.
    /// </summary>
    private void MysteryBoxFadeToBlackComplete()
    {
        if (mysteryBoxPrize != null)
            Destroy(mysteryBoxPrize.gameObject);

        mysteryBoxTarget = 0;

        if (currentGiftIndex < currentGifts.Count)
            MysteryBoxCallback();
        else
            MysteryBoxExitCallback();
    }

    public void MysteryBoxExitCallback()
    {
        // Pending Invoke calls on this behaviour are cancelled before the page closes.
        CancelInvoke();
        SingletonMonoBehaviour<CutsceneManager>.Instance.StopCutscene();
        UiInstance.m_MainCameraGO.SetActive(true);
        Resources.UnloadUnusedAssets();
        // HideMenu also strips the shown gifts from the bulletin manager's list.
        HideMenu();
        SingletonMonoBehaviour<CameraController>.Instance.CurveWorld = false;
    }

    private void MysteryBoxUpdate()
    {
        UILabel label = GetLabel("ManagedLabel GiftBoxRewardReward");
        mysteryBoxAnimRemain -= Time.deltaTime;

        //Update Scale animation
        float scale = mysteryBoxScaleAnimation.Evaluate((kMysteryBoxAnimDuration - mysteryBoxAnimRemain) / kMysteryBoxAnimDuration);
        mysteryBoxPrize.localScale = new Vector3(scale, scale, scale);

        // At the end the final amount is shown, the target is zeroed to stop updates and
        // TapContinue appears.
        if (mysteryBoxAnimRemain <= 0f)
        {
            mysteryBoxAnimRemain = 0f;
            label.text = string.Format(mysteryBoxType, mysteryBoxTarget, SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisationPlural(mysteryBoxReward.m_Id, mysteryBoxTarget));
            mysteryBoxTarget = 0;
            GetSprite("ManagedSprite GiftBoxReward TapContinue").gameObject.SetActive(true);
        }
        else
        {
            int amountToShow = mysteryBoxTarget;
            // Amounts up to 10 show the final value throughout; larger ones count up linearly,
            // e.g. target 50 with 0.6 of 1.0 s left shows (int)Lerp(0, 50, 0.4) = 20.
            if (mysteryBoxTarget > 10)
                amountToShow = (int)Mathf.Lerp(0, mysteryBoxTarget, (1f - (mysteryBoxAnimRemain / kMysteryBoxAnimDuration)));
            label.text = String.Format(mysteryBoxType, amountToShow, SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisationPlural(mysteryBoxReward.m_Id, amountToShow));
        }
    }

    public void Update()
    {
        if (mysteryBoxTarget > 0)
            MysteryBoxUpdate();
    }
}
