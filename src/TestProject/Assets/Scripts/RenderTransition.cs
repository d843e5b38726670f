/*
 * Starts a named effect on demand. The name is the active theme's transitionEffectsPrefix followed
 * by the chosen eTransition name, such as the prefix plus "NightBridge", and it goes to
 * EffectsManager with m_TransitionData. The gizmo is a forward ray lengthMeters long.
 */
using UnityEngine;

[ExecuteInEditMode]
public class RenderTransition : MonoBehaviour {
	public TransitionData m_TransitionData;

	public void TriggerTransition()
	{
		string transition = SingletonMonoBehaviour<GameController>.Instance.GetActiveThemeData().transitionEffectsPrefix
			+ m_TransitionTheme.ToString();

		SingletonMonoBehaviour<EffectsManager>.Instance.DoEffect(transition, m_TransitionData, true);
	}

	public enum eTransition
	{
		Day,
		Night,
		RoadTransition,
		DayBridge,
		NightBridge,
	}

	public eTransition m_TransitionTheme;

	public void OnDrawGizmos()
	{
		DrawGizmos(false);
	}

	public void OnDrawGizmosSelected()
	{
		DrawGizmos(true);
	}

	private void DrawGizmos(bool pSelected)
	{
		Gizmos.DrawRay(transform.position, transform.forward * m_TransitionData.lengthMeters);
	}
}
