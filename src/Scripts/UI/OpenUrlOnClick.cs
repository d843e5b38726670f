/*
 * Opens the configured address through Application.OpenURL when its OnClick handler is called.
 */
using UnityEngine;

public class OpenUrlOnClick : MonoBehaviour
{
	public string url;

	private void OnClick()
	{
		Application.OpenURL(url);
	}
}
