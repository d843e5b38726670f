/*
 * On enable, calls Generic.HideChildren with the achievement manager's logged-in flag, then shows
 * the GPG leaderboard and achievement sprites and hides their default counterparts.
 */
using UnityEngine;

public class SocialAPITest : MonoBehaviour 
{
	void OnEnable()
	{
		Generic.HideChildren(transform, FFAchievementManager.Instance.LoggedIn);

		UI.Instance.GetSprite("ManagedSprite GPGLeaderobard").gameObject.SetActive(true);
		UI.Instance.GetSprite("ManagedSprite DefaultLeaderboard").gameObject.SetActive(false);

		UI.Instance.GetSprite("ManagedSprite GPGAchievement").gameObject.SetActive(true);
		UI.Instance.GetSprite("ManagedSprite DefaultAchievement").gameObject.SetActive(false);
	}
}
