/*
 * Property attribute holding a curve colour, green unless given, and a range Rect. In the Rect, x
 * and y are the time and value minimums and width and height their spans, so times 0–10 and values
 * -5–5 give Rect(0,-5,10,10).
 */
using UnityEngine;

public class IntegerAnimCurveAttribute : PropertyAttribute
{
	public Color curveColor;
	public Rect ranges;

	public IntegerAnimCurveAttribute(float r, float g, float b)
	{
		curveColor = new Color(r, g, b);
		ranges = default(Rect);
	}

	public IntegerAnimCurveAttribute(float rangeTimeMin, float rangeTimeMax, float rangeValueMin, float rangeValueMax)
	{
		curveColor = new Color(0f, 1f, 0f);
		ranges = new Rect(rangeTimeMin, rangeValueMin, rangeTimeMax - rangeTimeMin, rangeValueMax - rangeValueMin);
	}

	public IntegerAnimCurveAttribute(float r, float g, float b, float rangeTimeMin, float rangeTimeMax, float rangeValueMin, float rangeValueMax)
	{
		curveColor = new Color(r, g, b);
		ranges = new Rect(rangeTimeMin, rangeValueMin, rangeTimeMax - rangeTimeMin, rangeValueMax - rangeValueMin);
	}
}
