using System;
using ResourceMan;
using UnityEngine;
using UnityEngine.Serialization;

// This class is for holding preset Tracks that make up a Transition.
public class EndlessTransitionCriteria : MonoBehaviour
{
	[System.Serializable]
	public class TrackData
	{
		/// <summary>
		/// Private but serialized, so it shows and saves in the inspector; this class never reads
		/// it.
		/// </summary>
		[SerializeField] private string debugName;
		public EndlessTrackCriteriaData trackCriteria;
		public ThemeEnum theme = ThemeEnum.None;
	}
	
	[Header("~ Intro ~")]
	public TrackData[] intro;
	
	[Header("~ Zone/Repeating ~")]
	public bool useZoneTracks;
	public TrackData zone;
	
	[Header("~ Outro ~")]
	public TrackData[] outro;
	public ThemeEnum exitTheme = ThemeEnum.None;
}
