/*
 * Groups the colour pairs for a header and two alternating row styles.
 */
using System;

using UnityEngine;

[Serializable]
public class ColourDataRank
{
	public ColourData Header;
	public ColourData RowColour1;
	public ColourData RowColour2;
}
