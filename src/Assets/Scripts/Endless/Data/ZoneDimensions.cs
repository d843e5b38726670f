using System;
using UnityEngine;

// This class is for holding zone items' dimensions.
[Serializable]
public class ZoneDimensions
{
	[Header("~~ Zone ~~")]
	public float approxZoneLength;
	public float approxZoneTransitionLength;
	[EnumFlags(typeof(LayerCategory))] public LayerCategory laneItemsRequire;
	[EnumFlags(typeof(LayerCategory))] public LayerCategory laneItemsExclude;
}
