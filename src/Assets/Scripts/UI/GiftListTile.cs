using EvneDor.MiderelTrollRace2.Gifting;
using UnityEngine;
using System.Collections;

public class GiftListTile : MonoBehaviour
{
	[SerializeField]
	private UITexture m_Avatar;
	[SerializeField]
	private UILabel m_Label;
	[SerializeField]
	private UIButton m_Button;

	private Texture2D m_LoadedProfilePic;
	private static Texture2D m_StaticTempTexture; //used to take the readonly texture 

	/// <summary>
	/// Null data leaves the tile untouched.
	/// </summary>
	public void Init(GiftBulletin lData, EventDelegate lOnCollect)
	{
		if (lData != null)
		{
			// The third argument is used only in texture names.
			StartCoroutine(LoadSocialNetworkProfilePictureAsync(lData.Sender.ImageUrl, m_Avatar, "GiftFriendImage"));

			m_Label.text = string.Format(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.SentYouA), lData.Sender.DisplayName, LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Gift));

			m_Button.onClick.Add(lOnCollect);
		}
	}

	public IEnumerator LoadSocialNetworkProfilePictureAsync(string url, UITexture texture, string displayName)
	{
		// With no URL nothing is downloaded and the avatar keeps its current texture.
		if (url == null)
		{
			yield break;
		}

		WWW getImageWWW = new WWW(url); //create a url request for the download 
		yield return getImageWWW; //wait until we're done loading the profile texture 

		if (!string.IsNullOrEmpty(getImageWWW.error))
		{
			MoonBug.Log("[UI] Error downloading image at url:" + url + "  error: " + getImageWWW.error, false);
		}
		else
		{
			m_StaticTempTexture = getImageWWW.textureNonReadable; //copy the profile picture to our temp profile
			m_StaticTempTexture.name = "www_image_" + displayName; //name the texture;  

			// A separate readable texture receives the bytes. The non-readable copy is destroyed
			// once this one is assigned.
			m_LoadedProfilePic = new Texture2D(m_StaticTempTexture.width, m_StaticTempTexture.height, TextureFormat.RGB565, false);
			m_LoadedProfilePic.name = "ProfilePic_" + displayName;
			//convert the texture2D back to read+write
			getImageWWW.LoadImageIntoTexture(m_LoadedProfilePic); //put the bytes of the image into the new texture that's in read/write mode
			texture.mainTexture = m_LoadedProfilePic; //set the material texture to be our friends picture

			DestroyImmediate(m_StaticTempTexture); //destroy the temp image 
		}

		// Dispose runs on both the error and success paths.
		getImageWWW.Dispose(); //release the memory
	}
}
