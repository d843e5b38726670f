/*
 * Maps elapsed time to a speed by reading a normalized shape curve and scaling it between the
 * minimum and maximum speeds, then turns that speed into distance. EvaluateSpeed reads the curve
 * at time divided by the ramp duration. CreateSpeedDistanceCurve integrates the same mapping with
 * the trapezoid rule into a keyframed curve, and FindTimeDeltaForDistance steps forward in time
 * adding trapezoid areas until a target distance is covered. All three read the same serialized
 * speeds, duration and curve.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class SpeedTimeCurve : MonoBehaviour
{
    #region members
    [SerializeField]
    private float _speedMin = 16; // meters/sec
    [SerializeField]
    private float _speedMax = 30; // meters/sec
    [SerializeField]
    private float _speedRampDuration = 180.0f; // seconds

    [SerializeField, Tooltip("X axis = Time, Y axis = Speed")]
    private AnimationCurve _timeSpeedCurve;
    #endregion members

    #region properties
    public float speedMin { get { return _speedMin; } private set { _speedMin = value; } }
    public float speedMax { get { return _speedMax; } private set { _speedMax = value; } }
    public float speedRampDuration { get { return _speedRampDuration; } private set { _speedRampDuration = value; } }
    public AnimationCurve timeSpeedCurve { get { return _timeSpeedCurve; } private set { _timeSpeedCurve = value; } }
    #endregion properties

    public float EvaluateSpeed(float pTime)
    {
        // Example: at time 90 with a ramp of 180 the curve is read at 0.5, and a curve value of
        // 0.5 gives 16 + 0.5 * 14 = 23.
        return Mathf.Lerp(speedMin, speedMax, timeSpeedCurve.Evaluate(pTime / speedRampDuration));
    }

    public AnimationCurve CreateSpeedDistanceCurve(int pSamples = 100)
    {
        // The curve is sampled over 0..1, with x scaled by the ramp duration and y mapped to
        // speedMin plus value times the speed range, so each summed area is a distance in meters.
        return CreateCurveOfArea(timeSpeedCurve,0.0f,1.0f,pSamples
            ,0.0f, speedMin,speedRampDuration,speedMax- speedMin);
    }

    /// <summary>
    /// Each sample adds one trapezoid slice, and the key for that slice sits at the running area
    /// total, with the mean height of the slice's two edges.
    /// </summary>
    public static AnimationCurve CreateCurveOfArea(AnimationCurve pCurve, float pXStart, float pXLength, int pSamples, float pXOffset = 0.0f,float pYOffset = 0.0f, float pXScale =1.0f,float pYScale =1.0f)
    {
        List<Vector2> sums = new List<Vector2>();
        float nextSum = 0;
        for (var j = 1; j <= pSamples; j++)
        {
            // Get coordinates for the edges of a slice.
            var x0 = pXStart + (j - 1) * pXLength / pSamples;
            var x1 = pXStart + j * pXLength / pSamples;
            float xt = pCurve.Evaluate(x0);
            float xt1 = pCurve.Evaluate(x1);
            x0 = x0 * pXScale +pXOffset;
            x1 = x1 * pXScale +pXOffset;
            xt = xt * pYScale + pYOffset;
            xt1 = xt1 * pYScale + pYOffset;
            // Calculate area
            // http://www.gamedev.net/topic/436040-area-of-a-quadri/
            var area = (xt1+xt)*(pXScale*pXLength/pSamples) * 0.5f;

            // Example: slice heights 16 and 18 with a width of 1.8 give an area of 30.6.
            nextSum += area;
            sums.Add(new Vector2(nextSum, Mathf.Lerp(xt1, xt, 0.5f)));
        }

        Keyframe[] keyframes = new Keyframe[pSamples];

        for (int i = 0; i < pSamples; i++)
        {
            float prevTangent;
            if (i == 0)
            {
                prevTangent = 0;
            }
            else
            {
                float dt = sums[i].x - sums[i-1].x;
                prevTangent = (sums[i].y - sums[i-1].y) / dt;
            }
    
            float nextTangent;
            if (i == pSamples - 1)
            {
                nextTangent = 0;
            }
            else
            {
                float dt = sums[i+1].x - sums[i].x;
                nextTangent = (sums[i+1].y - sums[i].y) / dt;
            }
            keyframes[i] = new Keyframe(sums[i].x, sums[i].y,prevTangent ,nextTangent);
        }
        AnimationCurve areaCurve = new AnimationCurve(keyframes);
        areaCurve.SmoothAllTangents();
        return areaCurve;
    }

    public float FindTimeDeltaForDistance(float pTimeStart,float pDistance,float pTimeStep = 0.5f)
    {

        float normalizedStartTime = pTimeStart / speedRampDuration;
        float timeStartEvaluation = timeSpeedCurve.Evaluate(normalizedStartTime);
        float foundDistance = 0;
        float foundTimeDelta = 0;
        float previousSpeed = Mathf.Lerp(speedMin, speedMax, timeStartEvaluation);
        // foundDistance is still 0 here, so a distance of zero or less returns a delta of 0.
        if (foundDistance >= pDistance)
            return foundTimeDelta;
        // Past the ramp end the loop stops and returns the elapsed delta, even if the distance was
        // not reached.
        while (pTimeStart + foundTimeDelta <= speedRampDuration)
        {
            foundTimeDelta += pTimeStep;
            float normalizedTime = (pTimeStart + foundTimeDelta) / speedRampDuration;
            float curveEvaluation = timeSpeedCurve.Evaluate(normalizedTime);
            float nextSpeed = Mathf.Lerp(speedMin, speedMax, curveEvaluation);
            // Trapezoid step: speeds 16 and 17 with a step of 0.5 add 8.25 meters.
            foundDistance += (previousSpeed + nextSpeed) * pTimeStep * 0.5f;
            if (foundDistance >= pDistance)
                return foundTimeDelta;
            previousSpeed = nextSpeed;
        }

        return foundTimeDelta;
    }

}
