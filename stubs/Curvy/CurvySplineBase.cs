// Replacement for CurvySplineBase (Curvy splines): the base of a spline, the sender that its refresh event passes.
using UnityEngine;

public class CurvySplineBase : MonoBehaviour
{
}
