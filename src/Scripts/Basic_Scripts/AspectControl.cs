/*
 * Computes, once in Awake, where the screen's long-to-short side ratio sits between 4:3 and 16:9,
 * as a 0–1 value exposed through AspectDelta.
 */
using UnityEngine;

public class AspectControl : SingletonMonoBehaviour<AspectControl> {
	private const float m_4_3 = 1.33333337f;

	private const float m_16_9 = 1.77777779f;

	[SerializeField]
	private float m_AspectDelta;

	[SerializeField]
	private float m_ScreenAspect;

	public float AspectDelta {
		get {
			return this.m_AspectDelta;
		}
	}

	public override void Awake()
	{
		base.Awake();
		if (Screen.height > Screen.width) {
			this.m_ScreenAspect = (float)Screen.height / (float)Screen.width;
		} else {
			this.m_ScreenAspect = (float)Screen.width / (float)Screen.height;
		}
		// 2.25 is about 1/(16/9 − 4/3), so a 4:3 screen gives 0 and a 16:9 screen gives 1, and any
		// wider screen clamps to 1.
		this.m_AspectDelta = Mathf.Clamp01(2.25000024f * (this.m_ScreenAspect - m_4_3));
	}
}
