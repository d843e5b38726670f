using UnityEngine;
using System;



/// <summary>
/// 20.12 fixed point held in an int. One = 4096 stands for 1.0, so 1.5 is 6144.
/// </summary>
public class FxMath
{
	public const int SHIFT = 12;

	public const int Two = 2 << SHIFT;
	public const int One = 0x1000;
	public const int Half = 0x1000/2;
	public const int Quarter = 0x1000/4;
	public const int Eighth = 0x1000/8;
	public const int Zero = 0x0000;
	/// <summary>
	/// The float limits are ±524287, whose fixed forms fit an int: 524287 × 4096 = 2147479552.
	/// </summary>
	public const int MaxValueFx = 0x7FFFEFFF;
	public const float MaxValueFloat = 524287f;
	public const int MinValueFx = unchecked((int)0x80001000);
	public const float MinValueFloat = -524287f;

	/// <summary>
	/// 57.2957795 in fixed point, about 234683.
	/// </summary>
	public const int RadToDeg = (int)(0x1000 * 57.2957795f);

	/// <summary>
	/// π × 4096 ≈ 12867.96, rounded to 12868.
	/// </summary>
	public const int PI = 12868;
	public const int PI_Half = PI/2;
	public const int PI_2 = 2 * PI;
	private const int PI_OneDotHalf = 3 * PI_Half;




	public static float ToFloat(int fx)
	{
		return (float)(fx / (double)One);
	}

	/// <summary>
	/// The arithmetic shift floors, so -1.5 (-6144) gives -2.
	/// </summary>
	public static int ToInt(int fx)
	{
		return fx>>SHIFT;
	}

	/// <summary>
	/// Rounds to the nearest step; Math.Round sends exact halves to the even neighbour.
	/// </summary>
	public static int ToFixed(float fl)
	{
		return (int)Math.Round(fl * (double)One);
	}


	public static int DegToRadians(int degreesFx)
	{
		return FxMath.Div(degreesFx, RadToDeg);
	}

	public static int RadToDegrees(int radiansFx)
	{
		return FxMath.Mul(radiansFx, RadToDeg);
	}

	/// <summary>
	/// PostDecimal is in thousandths: (3, 250) gives 12288 + 1024000/1000 = 13312, which is 3.25.
	/// It is always added, so (-3, 250) gives -2.75.
	/// </summary>
	public static int FromParts( int PreDecimal, int PostDecimal )
	{
		int ret = FxMath.ToFixed( PreDecimal );
		if ( PostDecimal!=0 )
		ret += (FxMath.ToFixed( PostDecimal )/1000);
		return ret;
	}

	/// <summary>
	/// Multiplies two 20.12-bit fixed-point values
	/// </summary>
	/// <param name="a"></param>
	/// <param name="b"></param>
	/// <returns></returns>
	public static int Mul(int a, int b)
	{
		// The long product keeps the high bits before the shift. For example, 2.0×3.0 is
		// 8192×12288>>12 = 24576, which is 6.0.
		return (int)(((long)a * (long)b) >> SHIFT);
	}

	/// <summary>
	/// Divides two 20.12-bit fixed-point values
	/// </summary>
	/// <param name="a"></param>
	/// <param name="divisor"></param>
	/// <returns></returns>
	public static int Div(int a, int divisor)
	{
		// Pre-shifting the dividend keeps 12 fraction bits in the quotient. A divisor of 0 throws
		// DivideByZeroException.
		return (int)(((long)a << SHIFT) / (long)divisor);
	}



	/// <summary>
	/// Calculates the square root of a fixed-point value
	/// using an iterative algorithm.
	/// 
	/// The returned fixed point is precise to the number of inputed iterations.
	/// </summary>
	public static int Sqrt(int a, int numberOfIterations)
	{
		if (a<0)
		{
			throw new ArithmeticException("Input Error - less than zero");
		}

		if (a==0)
		{
			return 0;
		}

		// The starting guess is (a + 1.0)/2, and each step is Newton's (x + a/x)/2. For Sqrt(4.0)
		// the guesses run 10240, 8396, 8194, 8192.
		int xhalf = (a+(One))>>1;

		for (int i=0;i<numberOfIterations;++i)
		{
			xhalf = (xhalf + FxMath.Div(a, xhalf))>>1;
		}

		if (a<0)
		{
			throw new ArithmeticException("Overflow");
		}
		else
			return xhalf;

	}

	public static int Sqrt(int a)
	{
		// Larger inputs start further from the root, so they get more iterations: 8 by default, 12
		// above 100.0, and 16 above 1000.0.
		byte numberOfIterations = 8;
		if (a > 100 * One)
			numberOfIterations = SHIFT;
		
		if (a > 1000 * One)
			numberOfIterations = 16;
		return FxMath.Sqrt(a, numberOfIterations);
	}



	/// <summary>
	/// input : 0...360 ( deg )
	/// output : 0...4096 (.12f value form)
	/// </summary>
	private static int[] SIN_TABLE = new int[]
	{
		0,71,142,214,285,357,428,499,570,641,
		711,781,851,921,990,1060,1128,1197,1265,1333,
		1400,1468,1534,1600,1665,1730,1795,1859,1922,1985,
		2048,2109,2170,2230,2290,2349,2407,2464,2521,2577,
		2632,2686,2740,2793,2845,2896,2946,2995,3043,3091,
		3137,3183,3227,3271,3313,3355,3395,3434,3473,3510,
		3547,3582,3616,3649,3681,3712,3741,3770,3797,3823,
		3849,3872,3895,3917,3937,3956,3974,3991,4006,4020,
		4033,4045,4056,4065,4073,4080,4086,4090,4093,4095,
		4096
	};

	/// <summary>
	/// Input is fixed-point radians. Negative values have 2π added until they are non-negative, and
	/// values above 2π are reduced modulo 2π.
	/// </summary>
	public static int Sin(int i)
	{
		int j = 0; // interpolator.

		while (i<0)
		{
			i+=PI_2;
		}

		if (i>PI_2)
		{
			i %= PI_2;

		}


		// val is used as whole degrees 0..360 against the 91-entry quarter table, and j as the
		// remaining tenths.
		int val = FxMath.Mul(FxMath.Mul(i, 10), 23468);

		// At exact multiples of π/2 the tenths term stays 0.
		switch (i)
		{
			case 0:
			case PI_Half:
			case PI:
			case PI_OneDotHalf:
			case PI_2:
				break;
			default:
				j = FxMath.Mul(FxMath.Mul(i, 100), 23468) - (val*10);
				break;
		}




		// Maps every quadrant onto 0..90 degrees: 120 reads 60, 200 reads -20, and 300 reads -60.
		if (val <= 90)
			return sin_lookup(val, j);
		else if (val <= 180)
			return sin_lookup(180 - val, j);
		else if (val <= 270)
			return -sin_lookup(val - 180, j);

		return -sin_lookup(360 - val, j);
	}

	private static int sin_lookup(int i, int j)
	{
		// Interpolates toward the next entry only for j in 1..9 and i below 90, so i+1 stays
		// inside the table.
		if (j>0 && j<10 && i<90)
		{
			return SIN_TABLE[i]+FxMath.Mul(FxMath.Div(SIN_TABLE[i+1]-SIN_TABLE[i],10),j);
		}
		else return SIN_TABLE[i];
	}

	public static int Cos(int i)
	{
		// Uses cos(x) = sin(x + π/2).
		return Sin(i+PI_Half);
	}


	/// <summary>
	/// It will probably only work between PI/2 and -PI/2 where you get ==MinValueFx at 90 or -90 degrees
	/// </summary>
	[Obsolete("This is WIP")]
	public static int Tan(int i)
	{
		// Returns MinValueFx when the cosine is exactly 0.
		int cosine = FxMath.Cos(i);
		if (cosine == 0)
		{
			return FxMath.MinValueFx;
		}
		else
		return FxMath.Div(FxMath.Sin(i), cosine);
	}


	/**
     * ARC SINE
     *
     * Domain: [-1,1]
     * Range: [-pi/2, pi/2]
     *
     * were pi = 3.14159...
     */
	public static int Asin( int F )
	{
		bool negative = (F<0);
		F = Mathf.Abs(F);
		if(F > FxMath.One )
			throw new ArithmeticException("Bad Asin Input:"+FxMath.ToFloat(F));

		// A polynomial in |F| is multiplied by sqrt(1 − |F|) and subtracted from π/2. The sign is
		// restored afterwards because asin is odd.
		int sq = Mul(35 << SHIFT, F);
		sq = ((sq - (599880)) >> SHIFT) * F;
		sq = ((sq + (1420468)) >> SHIFT) * F;
		sq = ((sq - (3592413)) >> SHIFT) * F;
		sq = ((sq + (26353447)) >> SHIFT);
		int result = PI_Half - Mul(Sqrt(FxMath.One - F), sq);
		if(!negative) return result;
		return -result;
	}

	/**
	 * ARC TANGENT
	 *
	 * Domain: [-inf, inf]
	 * Range: [-pi/2, pi/2]
	 *
	 * This can be derived from asin, since:
	 *
	 * atan(F) = asin( F / sqrt(1 + F^2) )
	 */
	public static int Atan( int F )
	{
		// For |F| > 1 it uses atan(F) = ±π/2 − atan(1/F), so the Asin path only sees |F| ≤ 1.
		if (F > FxMath.One || F < -FxMath.One)
			return ((F > 0) ? PI_Half : -PI_Half) - Atan(Div(FxMath.One, F));
		return Asin(Div(F, Sqrt(FxMath.One + Mul(F, F))));
	}


	/// <summary>
	/// This is a fixed-point function that returns
    /// the arc tangent of the ratio F1/F2.
	/// 
	/// It can be addeded incrementally as F1 increases as 
	/// F2 crosses the zero boundary, in either direction.
	/// The result is measured in radians, spanning all
	/// four quadrants from -PI to +PI.
	/// </summary>
	/// <param name="F1"></param>
	/// <param name="F2"></param>
	/// <returns></returns>
	public static int Atan2( int F1, int F2 )
	{
		if(F2==0 && F1==0){
			return 0;
		}
		int tan = Div(F1, F2);
		int angle = 0;
		if(F2 > 0)
		{ // I and IV
			angle = Atan(tan);
		}
		else if(F2 < 0)
		{ // II and III
			if(F1 >= 0)
			{ // II
				// In the left half-plane the angle is measured back from π using |F1/F2|, and
				// negated below the axis.
				angle = PI - Atan(Mathf.Abs(tan));
			}
			else
			{ // III
				angle = -(PI - Atan(Mathf.Abs(tan)));
			}
		}
		else
		{
			angle = (F1 >= 0) ? PI_Half : -( PI_Half );
		}
		return angle;
	}
}
