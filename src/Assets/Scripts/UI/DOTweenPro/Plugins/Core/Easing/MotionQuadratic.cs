/*
 * Quadratic easing curve f(t) = (1−v)·t² + v·t. It starts with slope v, reaches 1 at t=1 and ends
 * with slope 2−v, so v=0 gives t² ending at velocity 2.
 */
using UnityEngine;

public class MotionQuadratic : Motion 
{
    private float a;
    private float b;

    public MotionQuadratic(float initialNormalizedVelocity) {
        
        b = initialNormalizedVelocity;
        // a = 1 − b keeps f(1) = a + b equal to 1 for any starting velocity.
        a = 1 - b;
    }

    public override float Get(float t) {
        if (t>1) t = 1;
        else if (t<0) t = 0;

        return a * t * t + b * t;
    }

    public override float GetVelocity(float t) {
        if (t>1) t = 1;
        else if (t<0) t = 0;

        return 2 * a * t + b;
    }
}
