/*
 * Marks the privacy prompt as done in PlayerPrefs, saves, enables the follow-up object and
 * destroys itself; Start runs this at once, and two other handlers open the privacy and terms
 * pages.
 */
using UnityEngine;

public class PrivacyMessage : MonoBehaviour
{
	public const string PRIVACY_KEY = "privacy_done";

	public GameObject enableOnContinue;

	public bool debugClear;

	public string privacyUrl = "https://www.studio.example/privacy-policy/";

	public string termsUrl = "https://www.studio.example/terms-of-service/";

	private void Start()
	{
		ContinueClick();
	}

	public void ContinueClick()
	{
		PlayerPrefs.SetInt(PRIVACY_KEY, 1);
		PlayerPrefs.Save();
		enableOnContinue.SetActive(value: true);
		Object.Destroy(base.gameObject);
	}

	public void PrivacyClick()
	{
		Application.OpenURL(privacyUrl);
	}

	public void TermsClick()
	{
		Application.OpenURL(termsUrl);
	}
}
