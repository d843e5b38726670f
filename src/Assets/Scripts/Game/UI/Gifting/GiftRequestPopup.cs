/*
 * Popup queued through MessageManager when a friend asks for a gift. CreateMessage queues it with
 * the friend's info, MessageSetup stores that info, and ShowMenu sets the subtitle and starts a
 * picture download, showing the face only once a texture arrives. HideMenu stops a download still
 * in flight and unloads and destroys the shown texture.
 */
using EvneDor.UserAccount.Common;
using System.Collections;
using UnityEngine;

public class GiftRequestPopup : UISingletonScreen<GiftRequestPopup>, IMessage
{
    [SerializeField] private UITexture friendFace;
    [SerializeField] private UILabel subtitle;

    /// <summary>
    /// The completion callback nulls this, so HideMenu only stops a download that is still running.
    /// </summary>
    private IEnumerator loadPictureTask;
    private BasicSocialUserInformation friendInfo;

    protected override string m_ScreenName
    {
        get
        {
            return "GiftRequest";
        }
    }

    public override void ShowMenu()
    {
        base.ShowMenu();

        friendFace.gameObject.SetActive(false);
        // friendInfo must already be set by MessageSetup; {0} is replaced by plain string
        // replacement, not string.Format.
        subtitle.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.FriendGiftPopupMessage).Replace("{0}", friendInfo.DisplayName);

        friendFace.mainTexture = null;
        friendFace.gameObject.SetActive(false);

        // A null texture after a failed download leaves the face hidden.
        loadPictureTask = LoadSocialPicture(friendInfo.ImageUrl, delegate(Texture2D texture)
        {
            if (texture)
            {
                this.friendFace.mainTexture = texture;
                this.friendFace.gameObject.SetActive(true);
            }

            this.loadPictureTask = null;
        });

        StartCoroutine(loadPictureTask);
    }

    public override void HideMenu()
    {
        base.HideMenu();

        if (loadPictureTask != null)
        {
            StopCoroutine(loadPictureTask);
        }

        // The shown texture is the downloaded one, so it is destroyed on hide and the next
        // ShowMenu starts with none.
        if (friendFace.mainTexture != null)
        {
            Resources.UnloadAsset(friendFace.mainTexture);
            Destroy(friendFace.mainTexture);
            friendFace.mainTexture = null;
        }
    }

    /// <summary>
    /// Hands the downloaded texture to onComplete, or null after logging an error, then disposes
    /// the request.
    /// </summary>
    private static IEnumerator LoadSocialPicture(string url, System.Action<Texture2D> onComplete)
    {
        WWW getImageWWW = new WWW(url);
        yield return getImageWWW;
        if (!string.IsNullOrEmpty(getImageWWW.error))
        {
            MoonBug.Log("[UI] Error downloading image at url:" + url + "  error: " + getImageWWW.error);
            onComplete(null);
        }
        else
        {
            onComplete(getImageWWW.textureNonReadable);
        }
        getImageWWW.Dispose();
    }

    public static void CreateMessage(BasicSocialUserInformation requestingFriend)
    {
        SingletonMonoBehaviour<MessageManager>.Instance.CreateMessage("GiftRequest", requestingFriend);
    }

    public void MessageSetup(MessageManager.MessageData pMsg)
    {
        this.friendInfo = (BasicSocialUserInformation)pMsg.messageData;
    }

    /// <summary>
    /// Always ready, so the message manager may show it as soon as it is queued.
    /// </summary>
    public bool ReadyToDisplayMessage()
    {
        return true;
    }

    public void OnMessageManagerWillShow()
    {
    }

    /// <summary>
    /// Supplies sample user info when the message manager runs a test message.
    /// </summary>
    public void OnTestMessage(out object pMessageData)
    {
        BasicSocialUserInformation testData =new BasicSocialUserInformation();
        testData.DisplayName = "Spit the Dog";
        testData.ImageUrl = "http://newsimg.bbc.co.uk/media/images/40235000/jpg/_40235533_spit203.jpg";
        pMessageData = testData;
    }
}
