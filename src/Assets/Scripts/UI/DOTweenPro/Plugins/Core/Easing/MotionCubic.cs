/*
 * Cubic easing curve f(t) = A·t³ + B·t² + C·t, with the constructor setting all three coefficients
 * from one velocity v. The curve goes from 0 at t=0 to 1 at t=1, since A+B+C = (−2+2v)+(3−3v)+v =
 * 1. Its slope at both ends equals v. For example, v=0 gives 3t²−2t³, which eases in and out, and
 * v=1 gives the straight line t.
 */
using UnityEngine;

public class MotionCubic : Motion 
{
    private float normalizedValuesFor2CubicMotions_FirstMotionA;
    private float normalizedValuesFor2CubicMotions_FirstMotionB;
    private float normalizedValuesFor2CubicMotions_FirstMotionC;

    public MotionCubic(float initialNormalizedVelocity) {
        
        // These coefficients make f(1)=1 and f′(0)=f′(1)=v; check 3A+2B+C = (−6+6v)+(6−6v)+v = v.
        normalizedValuesFor2CubicMotions_FirstMotionA = -2 + 2 * initialNormalizedVelocity;
        normalizedValuesFor2CubicMotions_FirstMotionB = 3 - 3 * initialNormalizedVelocity;
        normalizedValuesFor2CubicMotions_FirstMotionC = initialNormalizedVelocity;
    }

    public override float Get(float t) {
        if (t>1) t = 1;
        else if (t<0) t = 0;

        float tt = t*t;
        float ttt = tt * t;

        float cubisMs = normalizedValuesFor2CubicMotions_FirstMotionA * ttt + normalizedValuesFor2CubicMotions_FirstMotionB * tt + normalizedValuesFor2CubicMotions_FirstMotionC * t;

        return cubisMs;
    }    

    public override float GetVelocity(float t) {
        if (t>1) t = 1;
        else if (t<0) t = 0;

        // This is the derivative 3A·t² + 2B·t + C of Get's polynomial, evaluated on the same
        // clamped t.
        return 3 * normalizedValuesFor2CubicMotions_FirstMotionA * t * t + 2 * normalizedValuesFor2CubicMotions_FirstMotionB * t + normalizedValuesFor2CubicMotions_FirstMotionC;
    }
}
