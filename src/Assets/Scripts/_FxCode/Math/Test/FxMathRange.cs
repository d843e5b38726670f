using UnityEngine;

/// <summary>
/// Create a slider between the defined range.
/// </summary>
public class FxMathRange : PropertyAttribute {
	public float leftValue;
	public float rightValue;
	/// <summary>
	/// The bounds are stored as given; min is not compared with max.
	/// </summary>
	public FxMathRange ( float min, float max ) {
		leftValue = min;
		rightValue = max;
	}
}
