/*
 * Fills one leaderboard row from a leaderboard entry and loads that player's profile picture. Init
 * sets the name, score, rank and colours, choosing the "me" colours when the entry is the local
 * player's, and tints a medal sprite when the entry is the decorated subtype. The picture comes
 * straight from the entry when it already has an image; otherwise
 * LoadSocialNetworkProfilePictureAsync downloads it on a coroutine. The downloaded texture belongs
 * to the tile and is destroyed in OnDestroy.
 */
using System.Collections;
using UnityEngine;

public class LeaderboardTile : MonoBehaviour
{
    [Header("-Player Data_")]
    public UILabel m_PlayerPos;
    public UITexture m_ProfilePicture;
    public UILabel m_PlayerName;
    public UILabel m_ResultLabel;
    public UISprite m_Award;

    [Header("-General Display-")]
    public UISprite m_BackgroundSprite;

    /// <summary>
    /// Texture built from the download; OnDestroy destroys it.
    /// </summary>
    private Texture2D m_LoadedProfilePic;
    /// <summary>
    /// Static, so every tile shares this slot; it holds the decoded download only until its pixels
    /// are copied, then it is destroyed.
    /// </summary>
    private static Texture2D m_StaticTempTexture;
    private EvneDor.Leaderboards.Standard.LeaderboardEntry m_Data;

    /// <summary>
    /// coroutineOwner lets another active object run the download, since StartCoroutine needs an
    /// active GameObject; when it is null, the tile runs the download itself.
    /// </summary>
    public virtual void Init(EvneDor.Leaderboards.Standard.LeaderboardEntry lData, string rank, Color rowColour, Color rowFgColor, Color meRowColor, Color meRowFGColor, MonoBehaviour coroutineOwner = null)
    {
        m_Data = lData;

        if (coroutineOwner == null)
        {
            coroutineOwner = this;
        }

        // The localised "Me" text is used only when the local player's entry has no display name;
        // other players with empty names keep the empty string.
        if (string.IsNullOrEmpty(m_Data.User.DisplayName) && m_Data.IsMe)
        {
            m_PlayerName.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Me.ToString());
        }
        else
        {
            m_PlayerName.text = m_Data.User.DisplayName;
        }
        m_PlayerName.color = m_Data.IsMe ? meRowFGColor : rowFgColor;

        m_ResultLabel.text = m_Data.Score.ToString();
        m_ResultLabel.color = m_Data.IsMe ? meRowFGColor : rowFgColor;

        // The rank label is optional on the prefab, so it is skipped when unassigned.
        if (m_PlayerPos != null)
        {
            m_PlayerPos.text = rank;
            m_PlayerPos.color = m_Data.IsMe ? meRowFGColor : rowFgColor;
        }

        m_BackgroundSprite.color = m_Data.IsMe ? meRowColor : rowColour;

        // The tile is activated before the coroutine check, so the tile can pass the
        // activeInHierarchy test when it runs the download itself.
        gameObject.SetActive(true);

        //Medal stuff...
        if (m_Data is EvneDor.MiderelTrollRace2.LeaderboardOverride.DecoratedLeaderboardEntry && m_Award != null)
        {
            m_Award.gameObject.SetActive(true);
            // Colours are 0–255 channel values divided by 255 into Unity's 0–1 range. A medal name
            // matching no case leaves the award visible with its current colour.
            switch (((EvneDor.MiderelTrollRace2.LeaderboardOverride.DecoratedLeaderboardEntry)m_Data).MedalType)
            {
                case "Platinum":
                    m_Award.color = new Color(0.9f, 0.9f, 0.9f);
                    break;
                case "Gold":
                    m_Award.color = new Color(255 / 255f, 215 / 255f, 0 / 255f);
                    break;
                case "Silver":
                    m_Award.color = new Color(0.65f, 0.65f, 0.65f);
                    break;
                case "Bronze":
                    m_Award.color = new Color(205 / 255f, 127 / 255f, 50 / 255f);
                    break;
            }
        }
        else if (m_Award != null)
        {
            m_Award.gameObject.SetActive(false);
        }

        if (m_ProfilePicture != null)
        {
            //Start as early as possible
            if (m_Data.Image != null)
            {
                m_ProfilePicture.mainTexture = lData.Image;
            }
            else if (coroutineOwner.gameObject.activeInHierarchy)
            {
                coroutineOwner.StartCoroutine(LoadSocialNetworkProfilePictureAsync(m_Data.User.ImageUrl, m_ProfilePicture, m_Data.User.DisplayName));
            }
        }
    }

    public IEnumerator LoadSocialNetworkProfilePictureAsync(string url, UITexture texture, string displayName)
    {
        // A null URL ends the coroutine at once and leaves the current texture.
        if (url == null)
        {
            yield break;
        }

        WWW getImageWWW = new WWW(url);

        // Yielding the WWW suspends the coroutine until the request finishes, with either an error
        // or data.
        yield return getImageWWW;

        if (!string.IsNullOrEmpty(getImageWWW.error))
        {
            MoonBug.Log("[UI] Error downloading image at url:" + url + "  error: " + getImageWWW.error);
        }
        else
        {
            m_StaticTempTexture = (Texture2D)getImageWWW.textureNonReadable;
            m_StaticTempTexture.name = "www_image_" + displayName;
            // The copy matches the download's size and uses RGB565 with no mip chain, so a 128×96
            // image becomes a 128×96 16-bit texture.
            m_LoadedProfilePic = new Texture2D(m_StaticTempTexture.width, m_StaticTempTexture.height, TextureFormat.RGB565, false);
            m_LoadedProfilePic.name = "ProfilePic_" + displayName;
            getImageWWW.LoadImageIntoTexture(m_LoadedProfilePic);
            texture.mainTexture = m_LoadedProfilePic;
            GameObject.DestroyImmediate(m_StaticTempTexture);
        }

        getImageWWW.Dispose();
    }

    public void OnDestroy()
    {
        MoonBug.LogWarning("[UI]Destroying textures from leaderboard tile.");
        if (m_ProfilePicture != null)
        {
            m_ProfilePicture.mainTexture = null;
        }
        // Runs even when nothing was downloaded; the field is then null.
        Texture2D.DestroyImmediate(m_LoadedProfilePic);

        m_LoadedProfilePic = null;

        StopAllCoroutines();
    }
}
