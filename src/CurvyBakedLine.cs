// A baked spline that is a straight line from start to end with one
// rotation, which can be projected between worlds.
using UnityEngine;

public class CurvyBakedLine : CurvyBaked
{
    public CurvyBakedLine(string name, Vector3 start, Vector3 end, Quaternion rotation)
        : base(name, new[] { start, end }, new[] { rotation, rotation }, 1)
    {
    }

    public override bool IsStraightLine
    {
        get { return true; }
    }
}
