/*
 * Empty marker attribute; it carries no data.
 */
using UnityEngine;

public class FxMathFloat : PropertyAttribute{
}
