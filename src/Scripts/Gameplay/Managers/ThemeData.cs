/*
 * Holds one theme's serialized setup: an identifier, the transition effects prefix, a Context for
 * each of four day/night variants and an intro model asset path. GetThemeContext maps a ThemeEnum
 * to its Context, and the unique-list helpers run kAllThemes through it to gather distinct
 * contexts or theme names. RunValidation checks that the day and night contexts are filled.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Serialization;
using ResourceMan;

[Serializable]
public class ThemeData : ValidationUtility.IValidatable
{
    public string identifier;
    [SerializeField, Tooltip("This should match the prefix of the theme's effect names in EffectsManager that match the theme. eg Tokyo or Vegas ")] 
    public string transitionEffectsPrefix;

    [Header("~ Theme Contexts~")]
    [FormerlySerializedAs("dayThemeContext")] public Context day;    
    /// <summary>
    /// Like day, these load values saved under the older ...ThemeContext field names.
    /// </summary>
    [FormerlySerializedAs("dayBridgeThemeContext")] public Context dayBridge;
    [FormerlySerializedAs("nightThemeContext")] public Context night;
    [FormerlySerializedAs("nightBridgeThemeContext")] public Context nightBridge;
    [ResManAsset(extension: ".model.prefab")] public string introModel;
    
    public Context GetThemeContext(ThemeEnum pTheme)
    {
        switch (pTheme)
        {
            case ThemeEnum.Day:
            {
                return day;
            }
            case ThemeEnum.DayBridge:
            {
                return dayBridge;
            }
            case ThemeEnum.Night:
            {
                return night;
            }
            case ThemeEnum.NightBridge:
            {
                return nightBridge;
            }
            // None and any unlisted value give null, so callers must handle a missing context.
            case ThemeEnum.None:
            {
                return null;
            }
            default:
            {
                return null;
            }
        }
    }
    
    /// <summary>
    /// The four variants that have a Context field; None is left out because it maps to null.
    /// </summary>
    public static ThemeEnum[] kAllThemes =
    { 
        ThemeEnum.Day,
        ThemeEnum.DayBridge, 
        ThemeEnum.Night, 
        ThemeEnum.NightBridge
    };

    public List<Context> GetUniqueContexts()
    {
        var contexts = new List<Context>();

        for (int i = 0; i < kAllThemes.Length; ++i)
        {
            var resolution = GetThemeContext(kAllThemes[i]);
            // Contains uses Context equality, so a Context shared by several variants appears
            // once; if day and dayBridge hold the same one, three entries come back.
            if (!contexts.Contains(resolution))
                contexts.Add(resolution);
        }

        return contexts;
    }

    public List<string> GetUniqueThemeNames()
    {
        var themeNames = new List<string>();

        for (int i = 0; i < kAllThemes.Length; ++i)
        {
            var ctx = GetThemeContext(kAllThemes[i]);

            // Every context must be non-null here; names keep first-seen order, and a name used by
            // several variants is listed once.
            for (int n = 0; n < ctx.count; ++n)
            {
                if (!themeNames.Contains(ctx[n]))
                    themeNames.Add(ctx[n]);
            }
        }

        return themeNames;
    }

    public void RunValidation()
    {
        // Only day and night are required, so the bridge contexts may be empty; the first failed
        // check throws.
        if (day.count == 0)
            throw new ValidationException("Day Theme Context hasn't been set.");
        if (night.count == 0)
            throw new ValidationException("Night Theme Context hasn't been set.");
    }
}
