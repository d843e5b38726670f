/*
 * Static helpers for Unity AnimationCurve: shifting, smoothing every tangent, numeric area,
 * conversion to a bar chart, and vertical mirroring. Offset, CreateBarChart and MirrorY read the
 * input's keys and return a new curve, while SmoothAllTangents edits the curve it is given in
 * place.
 */
using System.Collections.Generic;
using UnityEngine;

public static class AnimationCurveExtensions
{
    public static AnimationCurve Offset(AnimationCurve pCurve, float pXOffset, float pYOffset)
    {
        Keyframe[] oldKeys = pCurve.keys;
        var newKeys = new Keyframe[oldKeys.Length];
        for (int i = 0; i < oldKeys.Length; i++)
        {
            var oldKey = oldKeys[i];
            // Moving time and value shifts the curve without changing its slopes, so the tangents
            // are copied unchanged.
            newKeys[i] = new Keyframe(oldKey.time + pXOffset, oldKey.value + pYOffset, oldKey.inTangent, oldKey.outTangent);
        }
        return new AnimationCurve(newKeys);
    }

    public static void SmoothAllTangents(this AnimationCurve pCurve)
    {
        for (var i = 0; i < pCurve.length; i++)
        {
            pCurve.SmoothTangents(i, 0);
        }
    }

    public static float AreaUnderCurve(AnimationCurve pCurve, float pXStart, float pXLength, int pSamples)
    {
        float aReturn = 0;

        // Trapezoidal rule over pSamples equal steps. With pXStart 0, pXLength 1 and pSamples 2,
        // it evaluates at 0, 0.5 and 1 and adds two trapezoids of width 0.5. A pSamples of 0 skips
        // the loop and returns 0, and parts of the curve below zero subtract from the total.
        for (int i = 1; i <= pSamples; ++i)
        {
            float sample = pXStart + (i - 1) * pXLength / pSamples;
            float sample2 = pXStart + i * pXLength / pSamples;

            float val = pCurve.Evaluate(sample);
            float val2 = pCurve.Evaluate(sample2);

            aReturn += (val2 + val) * (pXLength / pSamples) * 0.5f;
        }

        return aReturn;
    }

    public static AnimationCurve CreateBarChart(this AnimationCurve curve, float barWidth = 0.05f)
    {
        List<Keyframe> keys = new List<Keyframe>(curve.keys.Length * 2);

        for (var i = 0; i < curve.keys.Length; i++)
        {
            var key = curve.keys[i];

            // An infinite inTangent holds the previous value up to this key and then jumps, which
            // forms the bar's vertical left edge half a barWidth before the key.
            keys.Add(new Keyframe(key.time - barWidth / 2, key.value, Mathf.Infinity, 0.0f));

            if (i < curve.keys.Length - 1)
            {
                var nextKey = curve.keys[i + 1];
                // A drop to zero is added only when the gap to the next key is wider than one bar.
                // With barWidth 0.05 and keys at 1.00 and 1.03, no zero is inserted and the first
                // bar runs straight into the second at 1.005.
                if (nextKey.time - key.time > barWidth)
                {
                    keys.Add(new Keyframe(key.time + barWidth / 2, 0, Mathf.Infinity, 0.0f));
                }
            }
            else
            {
                keys.Add(new Keyframe(key.time + barWidth / 2, 0, Mathf.Infinity, 0.0f));
            }
        }

        if (keys.Count > 0)
        {
            // Inset zero time beginning.
            keys.Add(new Keyframe(keys[0].time - 0.01f, 0, Mathf.Infinity, 0.0f));
        }

        return new AnimationCurve(keys.ToArray());
    }

    public static AnimationCurve MirrorY(this AnimationCurve pCurve)
    {
        var animKeys = new Keyframe[pCurve.length];

        for (int i = 0; i < pCurve.length; i++)
        {
            animKeys[i].value = -pCurve.keys[i].value;
            animKeys[i].time = pCurve.keys[i].time;
            // Infinite tangents mark stepped segments and are copied unchanged; finite tangents
            // are negated along with the values.
            if (float.IsInfinity(pCurve.keys[i].inTangent))
                animKeys[i].inTangent = pCurve.keys[i].inTangent;
            else
                animKeys[i].inTangent = -pCurve.keys[i].inTangent;
            if (float.IsInfinity(pCurve.keys[i].outTangent))
                animKeys[i].outTangent = pCurve.keys[i].outTangent;
            else
                animKeys[i].outTangent = -pCurve.keys[i].outTangent;

        }
        // Wrap modes are carried over so the mirrored curve repeats or clamps outside its keys the
        // same way the source does.
        var mirroredCurve = new AnimationCurve(animKeys) { preWrapMode = pCurve.preWrapMode, postWrapMode = pCurve.postWrapMode };

        return mirroredCurve;
    }
}
