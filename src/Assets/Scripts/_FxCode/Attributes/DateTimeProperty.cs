/*
 * Inspector attribute that stores a calendar day. Time rebuilds it as UTC midnight, and GetEpoch
 * returns the seconds since the Unix epoch, truncated to int.
 */
using System;
using UnityEngine;

[Serializable]
public class DateTimeProperty : PropertyAttribute {
	public int Year;
	public int Month;
	public int Day;
	public DateTime Time{get {return new DateTime(Year,Month,Day,0,0,0,DateTimeKind.Utc);}}

	public DateTimeProperty ( DateTime d )
	{
		Year = d.Year;
		Month = d.Month;
		Day = d.Day;
	}

	public int GetEpoch()
	{
		// The result is whole seconds, so it is always a multiple of 86400.
		return (int)((Time - new DateTime(1970,1,1)).TotalSeconds);
	}
}
