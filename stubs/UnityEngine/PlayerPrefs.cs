// Stand-in for UnityEngine.PlayerPrefs (Unity engine): settings kept in a file under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Values live as strings in one dictionary, loaded from the JSON file on first use or when
    /// persistentDataPath changes, and written only by Save; so GetInt parses a value set by
    /// SetString, unlike Unity, which returns the default.
    /// </summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> s_Values;
        private static string s_Path;

        private static Dictionary<string, string> Values
        {
            get
            {
                string lPath = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (s_Values == null || s_Path != lPath)
                {
                    s_Path = lPath;
                    s_Values = File.Exists(lPath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(lPath)) : new Dictionary<string, string>();
                }
                return s_Values;
            }
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            return Values.TryGetValue(key, out string lValue) && int.TryParse(lValue, out int lInt) ? lInt : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value.ToString();
        }

        public static string GetString(string key)
        {
            return GetString(key, "");
        }

        public static string GetString(string key, string defaultValue)
        {
            return Values.TryGetValue(key, out string lValue) ? lValue : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
        }

        public static void DeleteKey(string key)
        {
            Values.Remove(key);
        }

        public static void Save()
        {
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"), JsonSerializer.Serialize(Values));
        }
    }
}
