using System;
using ResourceMan;
using UnityEngine;

// This class is for holding a theme's settings in the track factory.
[Serializable]
public class ThemeStyle
{
	public bool isDebugTheme;
	public Context themeContext;

	public bool enableAltTheme;
	public Context altThemeContext;
	public float altThemeContextIntervalDistance;
	public float altThemeContextLength;

	/// <summary>
	/// An alt theme counts only when it is enabled and its context holds at least one entry.
	/// </summary>
	public bool HasAltTheme()
	{
		return enableAltTheme && altThemeContext.count > 0;
	}
}
