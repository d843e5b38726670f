/*
 * Stores integer keys sorted by time and evaluates them as a step function that clamps outside the
 * first and last keys. Every insert goes through a binary search, so the list stays ordered with
 * at most one key per time, which Evaluate and RemoveKeyAtTime rely on. The class also converts to
 * and from Unity's float AnimationCurve.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[Serializable]
public class IntegerAnimCurve : IComparer<IntegerKeyframe>
{
	[SerializeField]
	private List<IntegerKeyframe> keys;
	public WrapMode postWrapMode;
	public WrapMode preWrapMode;

	public IntegerAnimCurve(params IntegerKeyframe[] keysIn)
	{
		keys = new List<IntegerKeyframe>();
		for (int i = 0; i < keysIn.Length; i++)
		{
			AddKey (keysIn[i].time, keysIn[i].value);
		}
	}

	public IntegerAnimCurve(AnimationCurve floatCurve) {
		keys = new List<IntegerKeyframe>();
		FromAnimationCurve(floatCurve);
	}

	public IntegerAnimCurve()
	{
		keys = new List<IntegerKeyframe>();
	}

	/// <summary>
	/// Orders keys by time only, so keys with equal times count as the same key.
	/// </summary>
	public int Compare(IntegerKeyframe x, IntegerKeyframe y)
	{
		if (x.time < y.time)
		{
			return -1;
		}
		if (x.time == y.time)
		{
			return 0;
		}
		return 1;
	}

	public void SortKeys()
	{
		keys.Sort (this);
	}

	public int AddKey(int time, int value)
	{
		return AddKey (new IntegerKeyframe { time = time, value = value });
	}

	public void RemoveKeyAtTime(int time)
	{
		var index = keys.BinarySearch (new IntegerKeyframe{ time = time, value = 0 }, this );
		if(index < 0) {
			return;
		}
		keys.RemoveAt( index );
	}

	public int Evaluate(int time)
	{
		if (keys.Count == 0)
		{
			return 0;
		}
		// With keys (0,5) and (10,8): time 4 is not found and ~num is 1, and stepping back gives
		// index 0 and value 5. Time -3 gives index -1 and uses preWrapMode. Time 12 gives index 2,
		// past the end, and postWrapMode returns 8.
		int num = keys.BinarySearch (new IntegerKeyframe{ time = time, value = 0 }, this );
		if (num >= 0)
		{
			return keys [num].value;
		}
		num = ~num;
		if (num < keys.Count)
		{
			num--;
			if (num < 0)
			{
				switch (preWrapMode)
				{
				case WrapMode.Default:
				case WrapMode.Once:
				case WrapMode.ClampForever:
					return keys [0].value;
				// Other wrap modes log an error and yield 0.
				default:
					Debug.LogError("Unsupported preWrapMode: " + this.preWrapMode.ToString());
					return 0;
				}
			}
			else
			{
				return keys [num].value;
			}
		}
		switch (postWrapMode)
		{
		case WrapMode.Default:
		case WrapMode.Once:
		case WrapMode.ClampForever:
			return keys [keys.Count - 1].value;
		default:
			Debug.LogError("Unsupported postWrapMode: " + postWrapMode.ToString());
			return 0;
		}
	}

	public int AddKey(IntegerKeyframe key)
	{
		int num = keys.BinarySearch (key, this );
		// A key at an existing time replaces that key; the returned index is its position in
		// either case.
		if (num >= 0)
		{
			keys [num] = key;
		}
		else
		{
			num = ~num;
			keys.Insert (num, key);
		}
		return num;
	}

	public void ClearKeys()
	{
		keys.Clear ();
	}

	public int keyCount
	{
		get
		{
			return keys.Count;
		}
	}

	public int GetKeyValue(int i)
	{
		return keys [i].value;
	}

	public int GetKeyTime(int i)
	{
		return keys [i].time;
	}

	public AnimationCurve ToAnimationCurve(bool isFixedPoint) {
		Keyframe[] keyframes = new Keyframe[keys.Count];

		if(isFixedPoint) {
			for(int i = 0; i < keys.Count; i++) {
				keyframes[i] = new Keyframe(FxMath.ToFloat(keys[i].time), FxMath.ToFloat(keys[i].value), float.PositiveInfinity, 0f);
			}

		} else {
			for(int i = 0; i < keys.Count; i++) {
				keyframes[i] = new Keyframe((float)keys[i].time, (float)keys[i].value, float.PositiveInfinity, 0f);
			}
		}

		return new AnimationCurve(keyframes) {
			preWrapMode = this.preWrapMode,
			postWrapMode = this.postWrapMode
		};
	}


	public void FromAnimationCurve(AnimationCurve src) {
		keys.Clear();

		for(int i = 0; i < src.keys.Length; i++) {
			// Times and values round up, so 1.2 becomes 2 and -1.7 becomes -1; source keys that
			// round to the same time leave only the later one.
			this.AddKey(Mathf.CeilToInt(src.keys[i].time), Mathf.CeilToInt(src.keys[i].value));
		}

		this.preWrapMode = src.preWrapMode;
		this.postWrapMode = src.postWrapMode;
	}
}
