/*
 * Serializable integer keyframe holding a time and a value.
 */
using System;


[Serializable]
public class IntegerKeyframe {
	public int time;
	public int value;

	public IntegerKeyframe() {}
	public IntegerKeyframe(int time, int value) {
		this.time = time;
		this.value = value;
	}
}
