/*
 * Shows one save-me tile with two labels and either an atlas sprite or a texture. The friend-chase
 * variant only stores the friend's image URL, and OnEnable downloads that picture into the
 * texture. A button on the tile responds only when it has click callbacks, which is checked on
 * each enable. Each downloaded picture is copied into a texture owned by the tile, and OnDestroy
 * releases it.
 */
using System.Collections;
using EvneDor.MiderelTrollRace2.FriendChase;
using UnityEngine;


public class SaveMeTile : MonoBehaviour
{
	[SerializeField] private UILabel m_TopLabel;
	[SerializeField] private UILabel m_BottomLabel;
	[SerializeField] private UISprite m_Sprite;
	[SerializeField] private UITexture m_Texture;
	[SerializeField] private UIButton m_Button;

	private string m_SocialURL;
	private Texture2D m_LoadedProfilePic;
	/// <summary>
	/// A static scratch texture holds the raw download and is destroyed right after its pixels are
	/// loaded into m_LoadedProfilePic.
	/// </summary>
	private static Texture2D m_StaticTempTexture;

	public void InitWithSprite(string lTopString, string lBottomString, string lSpriteName)
	{

		m_TopLabel.text = lTopString;
		m_BottomLabel.text = lBottomString;
		m_Texture.gameObject.SetActive(false);
		m_Sprite.gameObject.SetActive(true);
		UI.Instance.SetSprite(m_Sprite, lSpriteName);
	}

	public void InitWithTexture(string lTopString, string lBottomString, Texture2D lTexture)
	{

		m_TopLabel.text = lTopString;
		m_BottomLabel.text = lBottomString;
		m_Sprite.gameObject.SetActive(false);
		m_Texture.gameObject.SetActive(true);
		m_Texture.mainTexture = lTexture;
	}

	public void InitWithFriendChase(string lTopString, string lBottomString, FriendChaseScore lChase)
	{
		m_TopLabel.text = lTopString;
		m_BottomLabel.text = lBottomString;
		m_Sprite.gameObject.SetActive(false);
		m_Texture.gameObject.SetActive(true);
		// Clears any previous image, so the texture shows nothing until the new picture has
		// downloaded.
		m_Texture.mainTexture = null;
		m_SocialURL = lChase.ImageUrl;
	}

	void OnEnable()
	{
		// Stops a download started by an earlier enable, so it cannot overwrite the texture later.
		StopAllCoroutines();

		if (!string.IsNullOrEmpty(m_SocialURL))
		{
			StartCoroutine(LoadSocialNetworkProfilePictureAsync(m_SocialURL, m_Texture));
		}

		if (m_Button != null)
		{
			// The button and its scale effect are active only when onClick has at least one entry.
			// A callback set through SetButtonCallback after the tile is enabled takes effect only
			// on the next enable.
			m_Button.enabled = m_Button.onClick != null && m_Button.onClick.Count > 0;

			UIButtonScale lButtonScale = GetComponent<UIButtonScale>();

			if (lButtonScale != null)
			{
				lButtonScale.enabled = m_Button.enabled;
			}
		}
	}

	public void SetButtonCallback(EventDelegate lCallback)
	{
		if (m_Button != null)
		{
			if (lCallback == null)
			{
				// A null callback leaves an empty list, which OnEnable reads as having no
				// callback, so the button is disabled.
				m_Button.onClick = new System.Collections.Generic.List<EventDelegate>();
			}
			else
			{
				m_Button.onClick = new System.Collections.Generic.List<EventDelegate>()
				{
					lCallback
				};
			}
		}
	}

	public IEnumerator LoadSocialNetworkProfilePictureAsync(string url, UITexture texture, string displayName = null)
	{
		if (url == null)
		{
			yield break;
		}

		WWW getImageWWW = new WWW(url);

		yield return getImageWWW;

		if (!string.IsNullOrEmpty(getImageWWW.error))
		{
			MoonBug.Log("[UI] Error downloading image at url:" + url + "  error: " + getImageWWW.error, false);
		}
		else
		{
			m_StaticTempTexture = getImageWWW.textureNonReadable;
			// displayName defaults to null, so nothing is appended to these names unless a name is
			// passed.
			m_StaticTempTexture.name = "www_image_" + displayName;

			// The copy is the same size as the download, but in RGB565 with no mipmaps, so any
			// alpha is dropped.
			m_LoadedProfilePic = new Texture2D(m_StaticTempTexture.width, m_StaticTempTexture.height, TextureFormat.RGB565, false);
			m_LoadedProfilePic.name = "ProfilePic_" + displayName;
			getImageWWW.LoadImageIntoTexture(m_LoadedProfilePic);

			texture.mainTexture = m_LoadedProfilePic;
			// The downloaded texture is freed at once, because only the copy stays in use.
			DestroyImmediate(m_StaticTempTexture);
		}

		getImageWWW.Dispose();
	}

	public void OnDestroy()
	{
		MoonBug.LogWarning("[UI]Destroying textures from save me tile.", false);

		if (m_Texture != null)
		{
			// The texture reference is cleared before the loaded picture is destroyed, so the
			// UITexture does not point at a destroyed texture.
			m_Texture.mainTexture = null;
		}

		DestroyImmediate(m_LoadedProfilePic);
		m_LoadedProfilePic = null;


		StopAllCoroutines();
	}
}
