/*
 * Fills one friend row from a leaderboard entry with a name, a text colour and a profile picture.
 * The picture comes from the entry's Image when set, otherwise a coroutine downloads it into a new
 * RGB565 texture. The coroutine runs on the passed host behaviour, or the row itself when none is
 * given, and only starts while that host is active in the hierarchy.
 */
using System.Collections;
using EvneDor.Leaderboards.Standard;
using UnityEngine;

public class GiftFriendRow : MonoBehaviour
{
    public UITexture m_ProfilePicture;
    public UILabel m_PlayerName;
    public UIButton button;

    private LeaderboardEntry m_Data;
    private Texture2D m_LoadedProfilePic;
    /// <summary>
    /// Static, so all rows share one temporary download texture.
    /// </summary>
    private static Texture2D m_StaticTempTexture;

    internal void Init(LeaderboardEntry leaderboardEntry, string name, Color rowColour, Color rowFgColor, MonoBehaviour giftBoxPage)
    {
        if (giftBoxPage == null)
            giftBoxPage = this;

        m_Data = leaderboardEntry;

        // The localized Me label replaces only the player's own empty name; other empty names stay
        // blank.
        if (string.IsNullOrEmpty(m_Data.User.DisplayName) && m_Data.IsMe)
        {
            m_PlayerName.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Me.ToString());
        }
        else
            m_PlayerName.text = m_Data.User.DisplayName;

        m_PlayerName.color = rowFgColor;

        gameObject.SetActive(true);
        // With no cached image and an inactive host, the picture is left as it was.
        if (m_Data.Image != null)
        {
            m_ProfilePicture.mainTexture = leaderboardEntry.Image;
        }
        else if (giftBoxPage.gameObject.activeInHierarchy)
        {
            giftBoxPage.StartCoroutine(LoadSocialNetworkProfilePictureAsync(m_Data.User.ImageUrl, m_ProfilePicture, m_Data.User.DisplayName));
        }
    }

    /// <summary>
    /// Downloads into a fresh texture on success and logs on error; a null url ends the coroutine
    /// before any request.
    /// </summary>
    public IEnumerator LoadSocialNetworkProfilePictureAsync(string url, UITexture texture, string displayName)
    {
        if (url == null) yield break;
        WWW getImageWWW = new WWW(url);
        yield return getImageWWW;

        if (!string.IsNullOrEmpty(getImageWWW.error))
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

            // The decoded download is only needed for its size, so it is destroyed once copied.
            DestroyImmediate(m_StaticTempTexture);
        }
        getImageWWW.Dispose();
    }
}
