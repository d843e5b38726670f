/*
 * Accuracy harness for FxMath, run from the inspector. Ticking execute makes the next Update run
 * every test once. Each test delegate picks a random input and returns a float reference value, a
 * tolerance and the FxMath result converted back to float. Update repeats each test for its cycle
 * count, counts results outside the tolerance, and logs the failure rate and the average, minimum
 * and maximum error.
 */
using UnityEngine;
using System.Collections.Generic;


//	Instructions, enter play mode, checkbox execute in inspector and see debug log.
[ExecuteInEditMode]
public class FxMathTest : MonoBehaviour
{
	/// <summary>
	/// Tests report through out parameters, so a single delegate type covers every case.
	/// </summary>
	public delegate void TestAction(out string testName, out float target, out float epsilon, out float result);



	/// <summary>
	/// Pairs a test with how many random trials to run.
	/// </summary>
	public struct TestInstance
	{
public		TestAction action;
public		int cycles;
	};


	/// <summary>
	/// One-shot trigger. Update clears it immediately, so each tick runs the suite once.
	/// </summary>
	public bool execute;
	// Use this for initialization
	void Start()
	{


	}


	private void TestFloatConversion(out string testName, out float target, out float epsilon, out float result)
	{
		testName = "FloatConversion";
		float rand = Random.Range(FxMath.MinValueFloat, FxMath.MaxValueFloat);

		target = rand;
		result = FxMath.ToFloat(FxMath.ToFixed(rand));
		// One fixed step is 1/4096 ≈ 2.44e-4. Rounding in ToFixed keeps the error within half a
		// step, about 1.22e-4, which is below 2e-4.
		epsilon = 2e-4f;
	}

	private void TestFloatMinValue(out string testName, out float target, out float epsilon, out float result)
	{
		testName = "MinValueFloat";
		// Checks the representable extremes exactly, so one cycle is enough.
		const float rand = FxMath.MinValueFloat;

		target = rand;
		result = FxMath.ToFloat(FxMath.ToFixed(rand));
		epsilon = 2e-4f;
	}
	private void TestFloatMaxValue(out string testName, out float target, out float epsilon, out float result)
	{
		testName = "MaxValueFloat";
		const float rand = FxMath.MaxValueFloat;

		target = rand;
		result = FxMath.ToFloat(FxMath.ToFixed(rand));
		epsilon = 2e-4f;
	}

	private void TestDiv(out string testName, out float target, out float epsilon, out float result)
	{
		testName = "Div";
		float randA = Random.Range(-FxMath.MaxValueFloat, FxMath.MaxValueFloat);
		float randB = Random.Range(-FxMath.MaxValueFloat, FxMath.MaxValueFloat);

		target = randA / randB;
		result = FxMath.ToFloat(FxMath.Div(FxMath.ToFixed(randA), FxMath.ToFixed(randB)));
		epsilon = 2e-1f;
	}

	private void TestMul(out string testName, out float target, out float epsilon, out float result)
	{
		testName = "Mul";
		// Operands stay within ±√524286 ≈ 724.1, so their product stays inside the fixed-point
		// float range.
		float sqrtFloatMax = Mathf.Sqrt(FxMath.MaxValueFloat - 1);
		float randA = Random.Range(-sqrtFloatMax, sqrtFloatMax);
		float randB = Random.Range(-sqrtFloatMax, sqrtFloatMax);

		target = randA * randB;
		result = FxMath.ToFloat(FxMath.Mul(FxMath.ToFixed(randA), FxMath.ToFixed(randB)));
		epsilon = 2e-1f;
	}


	private void TestSqrt(out string testName, out float target, out float epsilon, out float result)
	{
		testName = "Sqrt";
		// Only non-negative inputs are drawn, because FxMath.Sqrt throws on negatives.
		float rand = Random.Range(0, FxMath.MaxValueFloat);

		target = Mathf.Sqrt(rand);
		result = FxMath.ToFloat(FxMath.Sqrt(FxMath.ToFixed(rand)));
		epsilon = 2e-2f;
	}

	private void TestSin(out string testName, out float target, out float epsilon, out float result)
	{
		testName = "Sin";
		// The ±3π range exercises the wrap-around for negative and over-2π angles.
		float rand = Random.Range(-3*Mathf.PI, 3*Mathf.PI);

		target = Mathf.Sin(rand);
		result = FxMath.ToFloat(FxMath.Sin(FxMath.ToFixed(rand)));
		epsilon = 1.5e-1f;
	}


	private void TestCos(out string testName, out float target, out float epsilon, out float result)
	{
		testName = "Cos";
		float rand = Random.Range(-3*Mathf.PI, 3*Mathf.PI);

		target = Mathf.Cos(rand);
		result = FxMath.ToFloat(FxMath.Cos(FxMath.ToFixed(rand)));
		epsilon = 1.5e-1f;
	}

	private void TestAsin(out string testName, out float target, out float epsilon, out float result)
	{
		testName = "Asin";
		// Inputs stay in [−1,1], the only domain FxMath.Asin accepts.
		float rand = Random.Range(-1f, 1f);

		target = Mathf.Asin(rand);
		result = FxMath.ToFloat(FxMath.Asin(FxMath.ToFixed(rand)));
		epsilon = 1e-1f;
	}

	private void TestAtan(out string testName, out float target, out float epsilon, out float result)
	{
		testName = "Atan";
		float rand = Random.Range(-1f, 1f);

		target = Mathf.Atan(rand);
		result = FxMath.ToFloat(FxMath.Atan(FxMath.ToFixed(rand)));
		epsilon = 1e-1f;
	}

	private void TestAtan2(out string testName, out float target, out float epsilon, out float result)
	{
		testName = "Atan2";
		float randA = Random.Range(-FxMath.MaxValueFloat, FxMath.MaxValueFloat);
		float randB = Random.Range(-FxMath.MaxValueFloat, FxMath.MaxValueFloat);

		// randB is passed as y and randA as x to both functions, so the comparison matches.
		target = Mathf.Atan2(randB, randA);
		result = FxMath.ToFloat(FxMath.Atan2(FxMath.ToFixed(randB), FxMath.ToFixed(randA)));
		epsilon = 1e-1f;
	}


	// Update is called once per frame
	void Update()
	{
		if(execute)
		{
			execute = false;

			List<TestInstance> tests = new List<TestInstance>();
			tests.Add(new TestInstance(){action = TestFloatConversion, cycles = 1000});
			tests.Add(new TestInstance(){action = TestFloatMinValue, cycles = 1});
			tests.Add(new TestInstance(){action = TestFloatMaxValue, cycles = 1});
			tests.Add(new TestInstance(){action = TestMul, cycles = 1000});
			tests.Add(new TestInstance(){action = TestDiv, cycles = 1000});
			tests.Add(new TestInstance(){action = TestSqrt, cycles = 1000});
			tests.Add(new TestInstance(){action = TestSin, cycles = 1000});
			tests.Add(new TestInstance(){action = TestCos, cycles = 1000});
			tests.Add(new TestInstance(){action = TestAsin, cycles = 1000});
			tests.Add(new TestInstance(){action = TestAtan, cycles = 1000});
			tests.Add(new TestInstance(){action = TestAtan2, cycles = 1000});




			for (int i = 0; i < tests.Count; ++i)
			{
				// Statistics are reset for each test.
				int c = 0;
				int error = 0;
				float totalError = 0;
				float minError = float.MaxValue;
				// Starts at float.MinValue, so the first error always replaces it.
				float maxError = float.MinValue;
				string testName = "none";
				// Post-increment runs the body exactly cycles times; 1000 cycles means c takes the
				// values 0 through 999.
				while (c++ < tests[i].cycles)
				{
					float target;
					float epsilon;
					float result;
					tests[i].action(out testName, out target, out epsilon, out result);
					// Targets beyond the fixed range, such as a Div with a tiny divisor, are
					// compared against the range limit instead.
					target = Mathf.Clamp(target, FxMath.MinValueFloat, FxMath.MaxValueFloat);
					float err = Mathf.Abs(result - target);
					if (err > epsilon)
						++error;

					totalError += err;
					minError = Mathf.Min(minError, err);
					maxError = Mathf.Max(maxError, err);

				}
				// One summary line per test, using the name the last trial reported.
				LogTestResult(testName, error, tests[i].cycles, totalError, minError, maxError);
			}

		}
	}

	private void LogTestFail(string testName, int testCycles, int testCount, float error)
	{
		Debug.Log("Test '" + testName + "' " + testCount.ToString() + "/" + testCycles.ToString() + " failed by: " + error);
	}

	private void LogTestResult(string testName, int failCount, int testCycles, float totalError, float minError, float maxError)
	{
		// Average error is the total divided by the cycle count.
		Debug.Log((failCount == 0 ? "Passed" : "FAILED") + " Test '" + testName + "'  Failure rate: " + failCount.ToString() + "/"
			+ testCycles.ToString() + " average error: " + (totalError / (float)testCycles) + " minError: " + minError + " maxError: " + maxError + " errorRange: " + (maxError - minError) + " total error: " + totalError);
	}
}
