/*
 * Curve attribute that passes each of its three constructor overloads unchanged to
 * IntegerAnimCurveAttribute. The overloads take a colour, time/value ranges, or both.
 */
using UnityEngine;

public class FxMathAnimCurveAttribute : IntegerAnimCurveAttribute
{
	/// <summary>
	/// The three floats are passed to the base as r, g, b.
	/// </summary>
	public FxMathAnimCurveAttribute(float r, float g, float b) : base(r, g, b)
	{}

	public FxMathAnimCurveAttribute(float rangeTimeMin, float rangeTimeMax, float rangeValueMin, float rangeValueMax) : base(rangeTimeMin, rangeTimeMax, rangeValueMin, rangeValueMax)
	{}


	public FxMathAnimCurveAttribute(float r, float g, float b, float rangeTimeMin, float rangeTimeMax, float rangeValueMin, float rangeValueMax) : base(r, g, b, rangeTimeMin, rangeTimeMax, rangeValueMin, rangeValueMax)
	{

	}
}
