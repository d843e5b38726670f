/*
 * Supplies the ResourceMan settings, reporting the fixed track resources folder as the resources
 * root.
 */
using UnityEngine;
using ResourceMan;

public class ResManSettings : IResManSettings
{
    public const string kTrackResourcesRoot = "Assets/Game/Track/Resources";
    public const string kCoreTheme = "Core";
    
    public string GetResourcesRoot()
    {
        return kTrackResourcesRoot;
    }
}
