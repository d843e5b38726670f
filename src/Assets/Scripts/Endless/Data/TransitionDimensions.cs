using System;
using UnityEngine;

// This class is for holding dimensional details for transition sections.
[Serializable]
public class TransitionDimensions
{
	public float transitionLength;
	public float exitZoneLength;
	public bool isSkippable;
}
