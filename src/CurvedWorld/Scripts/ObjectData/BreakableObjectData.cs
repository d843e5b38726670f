using System;
using ResourceMan;
using UnityEngine;

[Serializable]
public class BreakableObjectData : TrackObjectData
{
    public override void MirrorAboutSpline()
    {
        base.MirrorAboutSpline();
    }

    /// <summary>
    /// Base checks run first, then the first missing prefab path throws, so only one error is
    /// reported per run.
    /// </summary>
    public override void RunValidation()
    {
        // Check for the validity of all fields on this component
        base.RunValidation();

        // Check for null model path 
        if (string.IsNullOrEmpty(modelPrefabPath))
        {
            throw new ValidationException("Expected a modelPrefabPath", gameObject);
        }

        if (string.IsNullOrEmpty(collisionPrefabPath))
        {
            throw new ValidationException("Expected a collisionPrefabPath", gameObject);
        }
    }
}
