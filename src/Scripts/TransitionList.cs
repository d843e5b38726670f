/*
 * Serializable data holders for zone transitions. TransitionData pairs a length in meters with a
 * curve. TransitionList bundles one zone's settings: whether audio and rendering change, two fog
 * layers, sky quad material and UV placement, camera clear colour, bloom ranges with a curve and
 * duration, and the music and ambient tracks.
 */
using System;
using UnityEngine;

[Serializable]
public class TransitionData
{
	public float lengthMeters;

	public AnimationCurve transitionCurve;
}
[Serializable]
public class TransitionList
{
	public string zoneName;

	public bool audioChange;

	public bool renderChange;

	public bool fogActive;

	public Color fogColor;

	public float fogDensity;

	public float fogStart;

	public float fogEnd;

	public Color fog2Color;

	public float fog2Density;

	public float fog2Start;

	public float fog2End;

	public Material skyQuadMaterial;

	/// <summary>
	/// Defaults to tiling of one on both axes, while the offset defaults to zero.
	/// </summary>
	public Vector2 skyQuadUVTiling = Vector2.one;

	public Vector2 skyQuadUVOffset;

	[Obsolete]
	public Color ambientLightColor;

	public Color cameraClearColor;

	public float bloomThresholdMin;

	public float bloomIntensityMin;

	public float bloomThresholdMax;

	public float bloomIntensityMax;

	public bool undergroundBool;

	public AnimationCurve BloomCurve;

	public float bloomTime;

	public MusicBehaviour.Music m_Music;

	public MusicBehaviour.eAmbient m_Ambient;

	/// <summary>
	/// Material and AnimationCurve are reference types, so after copying both lists share the same
	/// sky material and bloom curve objects; colours, vectors and numbers are copied by value.
	/// </summary>
	public void CopyFrom(TransitionList pList)
	{
		zoneName = pList.zoneName;
		audioChange = pList.audioChange;
		renderChange = pList.renderChange;
		fogActive = pList.fogActive;
		fogColor = pList.fogColor;
		fogDensity = pList.fogDensity;
		fogStart = pList.fogStart;
		fogEnd = pList.fogEnd;
		fog2Color = pList.fog2Color;
		fog2Density = pList.fog2Density;
		fog2Start = pList.fog2Start;
		fog2End = pList.fog2End;
		skyQuadMaterial = pList.skyQuadMaterial;
		skyQuadUVTiling = pList.skyQuadUVTiling;
		skyQuadUVOffset = pList.skyQuadUVOffset;
		ambientLightColor = pList.ambientLightColor;
		cameraClearColor = pList.cameraClearColor;
		bloomThresholdMin = pList.bloomThresholdMin;
		bloomIntensityMin = pList.bloomIntensityMin;
		bloomThresholdMax = pList.bloomThresholdMax;
		bloomIntensityMax = pList.bloomIntensityMax;
		undergroundBool = pList.undergroundBool;
		BloomCurve = pList.BloomCurve;
		bloomTime = pList.bloomTime;
		m_Music = pList.m_Music;
		m_Ambient = pList.m_Ambient;
	}
}
