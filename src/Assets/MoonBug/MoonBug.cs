// The maker's MoonBug debug console: a logger over UnityEngine.Debug, and the panel of debug functions, toggles and
// application facts that the game registers; Show prints the panel to the log.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps static registries of debug functions, toggles and application facts, which any caller
/// fills by id or name, and Show writes them all to the Unity log. A repeated id or key replaces
/// the earlier entry. The log methods pass the message straight to UnityEngine.Debug and ignore
/// show. Nothing in this class runs a registered callback; Show only prints names and stored
/// states.
/// </summary>
public class MoonBug : MonoBehaviour
{
    public delegate void CustomFunctionCallback();

    public enum eBehaviors
    {
        kinematic
    }

    // The keys that run a function, numbered by their letter.
    public enum eMEvents
    {
        kKeyU = 'U'
    }

    public enum PanelID
    {
        Race
    }

    public interface iLogCollector
    {
        public enum LogTypes
        {
            Device,
            BuildVersion,
            BuildConfiguration
        }
    }

    /// <summary>
    /// Sorted by id, so Show lists functions in ascending id order; AddFunction with an existing id
    /// overwrites it.
    /// </summary>
    private static readonly SortedDictionary<int, KeyValuePair<string, CustomFunctionCallback>> s_Functions = new SortedDictionary<int, KeyValuePair<string, CustomFunctionCallback>>();
    /// <summary>
    /// Keyed by name alone, or by panel and name joined with a slash; the bool is the state given
    /// at registration and nothing here updates it.
    /// </summary>
    private static readonly Dictionary<string, KeyValuePair<bool, Action<bool>>> s_Toggles = new Dictionary<string, KeyValuePair<bool, Action<bool>>>();
    private static readonly Dictionary<iLogCollector.LogTypes, string> s_ApplicationData = new Dictionary<iLogCollector.LogTypes, string>();

    public eBehaviors m_State;

    // show: whether the line also goes to the console's on-screen panel, which is not drawn here.
    public static void Log(string pMessage, bool show = true)
    {
        Debug.Log(pMessage);
    }

    public static void LogWarning(string pMessage, bool show = true)
    {
        Debug.LogWarning(pMessage);
    }

    public static void LogError(string pMessage, bool show = true)
    {
        Debug.LogError(pMessage);
    }

    public static void AddFunction(int pId, string pName, CustomFunctionCallback pCallback)
    {
        s_Functions[pId] = new KeyValuePair<string, CustomFunctionCallback>(pName, pCallback);
    }

    public static void RemoveFunction(int pId)
    {
        s_Functions.Remove(pId);
    }

    public static void RemoveFunction(eMEvents pKey)
    {
        // eMEvents values are character codes, so kKeyU removes the function registered under id
        // 85.
        RemoveFunction((int)pKey);
    }

    public static void AddToggle(int pId, string pName, bool pState, Action<bool> pCallback)
    {
        // The id is ignored, so two toggles with the same name collide even with different ids.
        s_Toggles[pName] = new KeyValuePair<bool, Action<bool>>(pState, pCallback);
    }

    public static void AddToggle(PanelID pPanel, string pName, bool pState, Action<bool> pCallback)
    {
        // PanelID.Race with "Fog" gives the key "Race/Fog", which is kept apart from a plain "Fog"
        // toggle.
        s_Toggles[pPanel + "/" + pName] = new KeyValuePair<bool, Action<bool>>(pState, pCallback);
    }

    public static void ApplicationData(iLogCollector.LogTypes pType, string pData)
    {
        s_ApplicationData[pType] = pData;
    }

    public static void Show()
    {
        foreach (KeyValuePair<iLogCollector.LogTypes, string> lData in s_ApplicationData)
        {
            // Only the value is printed, not its LogTypes, and the dictionary sets the order.
            Debug.Log("[MoonBug] " + lData.Value);
        }
        foreach (KeyValuePair<int, KeyValuePair<string, CustomFunctionCallback>> lFunction in s_Functions)
        {
            Debug.Log("[MoonBug] Function " + lFunction.Key + ": " + lFunction.Value.Key);
        }
        foreach (KeyValuePair<string, KeyValuePair<bool, Action<bool>>> lToggle in s_Toggles)
        {
            Debug.Log("[MoonBug] Toggle " + lToggle.Key + ": " + (lToggle.Value.Key ? "ON" : "OFF"));
        }
    }
}
