/*
 * A serializable pair of foreground and background colours for one element.
 */
using System;

using UnityEngine;

[Serializable]
public class ColourData
{
	public Color FgColor;
	public Color BgColor;
}
