/*
 * Gives each advert network a public callback entry point; its two coroutines each wait six
 * seconds after being started and then end, with nothing run after the wait.
 */
using System.Collections;
using UnityEngine;

public class UIAdvert : MonoBehaviour
{
	private void Start()
	{
	}

	public void AdColonyCallback()
	{
	}

	public void ChartboostCallback()
	{
	}

	public void FlurryBannerCallback()
	{
	}

	public void FlurryFullCallback()
	{
	}

	public void TapJoyCallback()
	{
	}

	public void VungleCallback()
	{
	}

	private void AutoRequestChartboost(string reason)
	{
	}

	private IEnumerator AutoHideFlurry()
	{
		yield return new WaitForSeconds(6.0f);
	}

	private IEnumerator AutoRefreshTapjoy()
	{
		yield return new WaitForSeconds(6.0f);
	}
}
