/*
 * Hides its own GameObject once the daily event manager raises OnEventEnded, listening only while
 * enabled, and when pressed opens the goals menu at the DailyEvent target if showDailyEventOnClick
 * is set.
 */
using UnityEngine;

public class UIDailyEventItemOverlay : MonoBehaviour
{
	public bool showDailyEventOnClick;

	public void OnEnable()
	{
		SingletonMonoBehaviour<DailyEventManager>.Instance.OnEventEnded += OnEventEnded;
	}

	public void OnDisable()
	{
		SingletonMonoBehaviour<DailyEventManager>.Instance.OnEventEnded -= OnEventEnded;
	}

	public void OnDailyEventPressed()
	{
		if (showDailyEventOnClick)
		{
			UISingletonScreen<MultiChildMenu<GoalsMenu>>.Instance.ShowMenuWithTarget("DailyEvent");
		}
	}

	public void OnEventEnded(DailyEvent pEvent)
	{
		base.gameObject.SetActive(false);
	}
}
