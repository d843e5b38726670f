/*
 * Blends fog, sky quad UVs, camera clear colour, ambient light and bloom from a snapshot of the
 * current render state toward the settings of a named zone. DoEffect finds the zone's
 * TransitionList and may switch music. For render changes it snapshots the current state through
 * SaveCurrent and records the distance and time to blend over. LateUpdate then runs each frame
 * while m_NextTransition is non-null. It weights most values by distance travelled and bloom by
 * elapsed time, and once both are done it writes the final values and clears the transition.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityStandardAssets.ImageEffects;
using VacuumShaders.CurvedWorld;

public class EffectsManager : SingletonMonoBehaviour<EffectsManager>, ValidationUtility.IValidatable {
	/// <summary>
	/// Per-zone settings searched by zoneName; RunValidation requires every entry to have a sky
	/// quad material.
	/// </summary>
	public List<TransitionList> m_Settings;
	/// <summary>
	/// When true, LateUpdate never completes a transition, so blending keeps running; Start resets
	/// it to false whatever the inspector holds.
	/// </summary>
	public bool m_Debug;

	private bool fogSwitch;
	private float currentFog;
	private float maxFog;
	
	/// <summary>
	/// Seconds of bloom blend left. Since m_BloomTimeDelta is its reciprocal at the start,
	/// m_BloomTime * m_BloomTimeDelta falls from 1 to 0.
	/// </summary>
	private float m_BloomTime = 1;
	private float m_BloomTimeDelta;
	private float m_BloomCurveDelta = 0.1f;
	private float m_TransitionStartDistance = 1;
	private float m_DistanceCurve = 0.1f;

	private TransitionData m_TransitionData;
	private TransitionList m_OldSettings;

	private BloomOptimized m_FastBloom;
	private Camera m_Camera;

	[NonSerialized]
	private TransitionList m_NextTransition;
	
	private void Start()
	{
		m_Camera = SingletonMonoBehaviour<CameraController>.Instance.mainCamera;
		m_FastBloom = m_Camera.GetComponent<BloomOptimized>();
		if(m_FastBloom != null)
		{
			m_FastBloom.enabled = false;
		}

		m_Debug = false;
	}

	void ValidationUtility.IValidatable.RunValidation() {
		if(m_Settings.Any(transition => transition.skyQuadMaterial == null)) {
			throw new ValidationException("One or more settings have no sky quad material set.", gameObject);
		}
	}

	private void LateUpdate()
	{
		if (m_NextTransition != null)
		{
			m_BloomTime -= Time.deltaTime;
			if (m_TransitionData != null && m_TransitionData.lengthMeters > 0)
			{
				// Progress by distance: with start 100, length 50 and distance 125, the curve is
				// evaluated at 0.5.
				m_DistanceCurve = m_TransitionData.transitionCurve.Evaluate((MiderelController.Instance.DistanceUnscaled - m_TransitionStartDistance) / m_TransitionData.lengthMeters);
			}
			else
			{
				// With no distance data, the target values apply at full weight at once.
				m_DistanceCurve = 1.0f;
			}
			// Progress by time: a bloomTime of 2 gives a delta of 0.5, and with 1.5 seconds left
			// the curve is evaluated at 1 - 0.75 = 0.25.
			m_BloomCurveDelta = m_NextTransition.BloomCurve.Evaluate(1.0f - (m_BloomTime * m_BloomTimeDelta));
			RenderSettings.fogMode = FogMode.Linear;
			RenderSettings.fogColor = Color.Lerp(m_OldSettings.fogColor, m_NextTransition.fogColor, m_DistanceCurve);
			RenderSettings.fogDensity = Mathf.Lerp(m_OldSettings.fogDensity, m_NextTransition.fogDensity, m_DistanceCurve);
			RenderSettings.fogStartDistance = Mathf.Lerp(m_OldSettings.fogStart, m_NextTransition.fogStart, m_DistanceCurve);
			RenderSettings.fogEndDistance = Mathf.Lerp(m_OldSettings.fogEnd, m_NextTransition.fogEnd, m_DistanceCurve);

			SingletonMonoBehaviour<CameraController>.Instance.LerpFog(m_OldSettings, m_NextTransition, m_DistanceCurve);

			if (SingletonMonoBehaviour<CameraController>.Instance.mainCameraSkyQuad == null)
			{
				Debug.LogError("mainCameraSkyQuad hasn't been setup on CameraController");
			}

			// Tiling and offset are blended only when both sides share one material; otherwise the
			// new material just gets its own offset.
			if (m_OldSettings.skyQuadMaterial == m_NextTransition.skyQuadMaterial)
			{
				m_NextTransition.skyQuadMaterial.mainTextureScale = Vector2.Lerp(m_OldSettings.skyQuadUVTiling, m_NextTransition.skyQuadUVTiling, m_DistanceCurve);
				m_NextTransition.skyQuadMaterial.mainTextureOffset = Vector2.Lerp(m_OldSettings.skyQuadUVOffset, m_NextTransition.skyQuadUVOffset, m_DistanceCurve);
			}
			else
			{
				m_NextTransition.skyQuadMaterial.mainTextureOffset = m_NextTransition.skyQuadUVOffset;
			}
			SingletonMonoBehaviour<CameraController>.Instance.mainCameraSkyQuad.materials = new Material[] { m_NextTransition.skyQuadMaterial };

			m_Camera.backgroundColor = Color.Lerp(m_OldSettings.cameraClearColor, m_NextTransition.cameraClearColor, m_DistanceCurve);
            RenderSettings.ambientLight = Color.Lerp(m_OldSettings.ambientLightColor, m_NextTransition.ambientLightColor, m_DistanceCurve);
			
			if (m_FastBloom != null)
			{
				// Bloom runs only at the HIGH performance level and is switched off at any other
				// level.
				if (SingletonMonoBehaviour<PerformanceDetector>.Instance.performanceLevel == PerformanceDetector.PerformanceLevel.HIGH)
				{
					m_FastBloom.enabled = true;
					if (!m_NextTransition.undergroundBool)
					{
						// In the first half of the bloom time, threshold and intensity blend from
						// the saved values toward the new maximums; in the second half they blend
						// from the new minimums toward the maximums.
						if (m_BloomTime * m_BloomTimeDelta >= 0.5f)
						{
							m_FastBloom.threshold = Mathf.Lerp(m_OldSettings.bloomThresholdMin, m_NextTransition.bloomThresholdMax, m_BloomCurveDelta);
							m_FastBloom.intensity = Mathf.Lerp(m_OldSettings.bloomIntensityMin, m_NextTransition.bloomIntensityMax, m_BloomCurveDelta);
						}
						else
						{
							m_FastBloom.threshold = Mathf.Lerp(m_NextTransition.bloomThresholdMin, m_NextTransition.bloomThresholdMax, m_BloomCurveDelta);
							m_FastBloom.intensity = Mathf.Lerp(m_NextTransition.bloomIntensityMin, m_NextTransition.bloomIntensityMax, m_BloomCurveDelta);
						}
					}
					else if (m_NextTransition.undergroundBool)
					{
						// Underground targets blend between minimums by distance rather than by
						// time.
						m_FastBloom.threshold =	Mathf.Lerp(m_OldSettings.bloomThresholdMin, m_NextTransition.bloomThresholdMin, m_DistanceCurve);
						m_FastBloom.intensity = Mathf.Lerp(m_OldSettings.bloomIntensityMin, m_NextTransition.bloomIntensityMin, m_DistanceCurve);
					}
				}
				else
					m_FastBloom.enabled = false;
			}

			if (!m_Debug)
			{
				// Finishes only once the bloom time has run out and, when distance data exists,
				// the full length has been covered. The final values are then written exactly and
				// the transition is cleared.
				if (m_BloomTime <= 0)
				{
					if (m_TransitionData != null)
					{
						if (MiderelController.Instance.DistanceUnscaled >= m_TransitionStartDistance + m_TransitionData.lengthMeters)
						{
							RenderSettings.fogColor = m_NextTransition.fogColor;
							RenderSettings.fogDensity = m_NextTransition.fogDensity;
							RenderSettings.fogStartDistance = m_NextTransition.fogStart;
							RenderSettings.fogEndDistance = m_NextTransition.fogEnd;

							m_Camera.backgroundColor = m_NextTransition.cameraClearColor;
							RenderSettings.ambientLight = m_NextTransition.ambientLightColor;

							SingletonMonoBehaviour<CameraController>.Instance.LerpFog(m_NextTransition, m_NextTransition, 1.0f);

							m_NextTransition = null;
						}
					}
					else
						m_NextTransition = null;
				}
			}
		}
	}
	
	public string FindZoneName(ResourceMan.Context lThemeContext)
	{
		// Walks the context from its last entry to its first and returns the first entry that
		// names a configured zone, so later entries win. With a context of A, B, C and zones A and
		// B configured, B is returned; null if none match.
		int lIndex = lThemeContext.count;
		while (--lIndex >= 0)
		{
			for (int i = 0; i < m_Settings.Count; ++i)
			{
				if (m_Settings[i].zoneName == lThemeContext[lIndex])
				{
					return lThemeContext[lIndex];
				}
			}
		}
		return null;
	}
	
	public TransitionList FindTransitionList(string lZoneName)
	{
		// Linear search that returns the first entry with a matching zoneName, or null.
		for (int i = 0; i < m_Settings.Count; ++i)
		{
			if (m_Settings[i].zoneName == lZoneName)
			{
				return m_Settings[i];
			}
		}
		return null;
	}
	
	public void DoEffect(string lZoneName, TransitionData lTransitionData = null, bool lMusic = false)
	{
		// Cleared before the lookup so that an unknown zone also stops any running transition.
		m_NextTransition = null;
		
		TransitionList lEffect = FindTransitionList(lZoneName);
		if (lEffect != null)
		{
			DoEffect(lEffect, lTransitionData, lMusic);
		}
		else
		{
			DebugUtil.LogError("[EffectsManager] Unknown transition: " + lZoneName);
		}
	}
	
	public void DoEffect(TransitionList lEffect, TransitionData lTransitionData, bool lMusic = false)
	{
		m_NextTransition = null;
		// Music changes only when the settings allow it and the caller asks for it.
		if (lEffect.audioChange)
		{
			if (lMusic == true)
			{
				PlayMusic(lEffect);
			}
		}
		
		if (lEffect.renderChange)
		{
			// Must be set before SaveCurrent, which copies m_Music from it.
			m_NextTransition = lEffect;

			m_TransitionStartDistance = MiderelController.Instance.DistanceUnscaled;
			m_TransitionData = lTransitionData;

			// The 0.001 floor keeps the reciprocal finite: a bloomTime of 0 gives a delta of 1000.
			m_BloomTime = Mathf.Max(0.001f, m_NextTransition.bloomTime);
			m_BloomTimeDelta = 1.0f / m_BloomTime;

			SaveCurrent();

			// With no distance data the blend completes on the next LateUpdate, because
			// m_DistanceCurve becomes 1 and the tiny bloom time runs out; m_BloomTimeDelta keeps
			// the value computed above.
			if (lTransitionData == null  || Mathf.Approximately(lTransitionData.lengthMeters, 0))
			{
				fogSwitch = false;
				m_TransitionStartDistance = 0;
				m_TransitionData = null;
				m_BloomTime = 0.001f;
			}
		}
	}
	
	private void SaveCurrent()
	{
		// Snapshot of the current state that LateUpdate blends from. The current bloom threshold
		// and intensity go into the Min fields, which serve as the start values.
		m_OldSettings = new TransitionList();

		SingletonMonoBehaviour<CameraController>.Instance.SaveFog(m_OldSettings);
		m_OldSettings.ambientLightColor = RenderSettings.ambientLight;

		m_OldSettings.skyQuadMaterial = SingletonMonoBehaviour<CameraController>.Instance.mainCameraSkyQuad.sharedMaterial;
		if (m_OldSettings.skyQuadMaterial != null)
		{
			m_OldSettings.skyQuadUVOffset = m_OldSettings.skyQuadMaterial.mainTextureOffset;
			m_OldSettings.skyQuadUVTiling = m_OldSettings.skyQuadMaterial.mainTextureScale;
		}
		else
		{
			// Without a current sky material, the defaults are zero offset and unit tiling.
			m_OldSettings.skyQuadUVOffset = Vector2.zero;
			m_OldSettings.skyQuadUVTiling = Vector2.one;
		}

		m_OldSettings.m_Music = m_NextTransition.m_Music;

		if (m_FastBloom != null)
		{
			m_OldSettings.bloomThresholdMin = m_FastBloom.threshold;
			m_OldSettings.bloomIntensityMin = m_FastBloom.intensity;
		}
	}

	public void PlayMusic(TransitionList effect)
	{
		MusicBehaviour.Instance.playing	= effect.m_Music;
		MusicBehaviour.Instance.PlayingAmbient = effect.m_Ambient;
	}

	/// <summary>
	/// Each call toggles fogSwitch. When switching it on, it records the current fog end and four
	/// times that value, so an end of 100 gives a maximum of 400.
	/// </summary>
	public void FogTransition()
    {
        if(fogSwitch == false)
        {
            maxFog = RenderSettings.fogEndDistance * 4;
            currentFog = RenderSettings.fogEndDistance;
        }
        fogSwitch = !fogSwitch;
    }
}
