/*
 * Measures real time since the last resume so long work can poll ShouldYield, pause, and then call
 * ResumedFromYield to restart the measure. NeverYield uses float.MaxValue, and AlwaysYield uses 0,
 * which makes ShouldYield always true.
 */
using UnityEngine;

public class YieldTimer
{
	public YieldTimer(float pMaxProcessTime)
	{
		maxProcessTime = pMaxProcessTime;
	}

	public static YieldTimer NeverYield
	{
		get
		{
			return new YieldTimer(float.MaxValue);
		}
	}

	public static YieldTimer AlwaysYield
	{
		get
		{
			return new YieldTimer(0);
		}
	}

	public float maxProcessTime;
	/// <summary>
	/// Read at construction, so timing starts when the timer is created. Copy carries this value
	/// over.
	/// </summary>
	private float yieldResumedTime = Time.realtimeSinceStartup;

	public float processTime
	{
		get
		{
			return Time.realtimeSinceStartup - yieldResumedTime;
		}
	}

	public bool ShouldYield()
	{
		return (processTime >= maxProcessTime);
	}

	public void ResumedFromYield()
	{
		yieldResumedTime = Time.realtimeSinceStartup;
	}

	public YieldTimer Copy()
	{
		return new YieldTimer(maxProcessTime)
		{
			yieldResumedTime = yieldResumedTime
		};
	}
}
