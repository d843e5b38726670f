// The maker's ResourceMan asset and theme manager: a theme is a folder of the Resources with an index of its asset
// paths; an asset is loaded from the last theme of a context that holds it.
using System.Collections.Generic;
using UnityEngine;

namespace ResourceMan
{
    /// <summary>
    /// Only files listed in a loaded theme index can be loaded; a file in the Resources but absent
    /// from the index is reported missing.
    /// </summary>
    public class ResMan
    {
        // The text file in each theme's folder that lists the theme's asset paths, one a line.
        private const string kIndexName = "ResManIndex";

        private readonly bool m_LogLoads;
        /// <summary>
        /// Themes, in the order they were first loaded.
        /// </summary>
        private readonly List<string> m_Themes = new List<string>();
        private readonly Dictionary<string, string[]> m_ThemeFiles = new Dictionary<string, string[]>();
        /// <summary>
        /// The same paths as a set, for HasFile lookups. The arrays keep the index order and any
        /// duplicates.
        /// </summary>
        private readonly Dictionary<string, HashSet<string>> m_ThemeFileSets = new Dictionary<string, HashSet<string>>();
        /// <summary>
        /// PushThemeContext and PopThemeContext must be called in pairs. The top context is the one
        /// that LoadObject uses.
        /// </summary>
        private readonly Stack<Context> m_Contexts = new Stack<Context>();

        public static ResMan Instance { get; set; }

        public ResMan(bool pLogLoads)
        {
            m_LogLoads = pLogLoads;
        }

        public Context currentContext
        {
            // With no context pushed this is null, and a load through it finds no theme and
            // returns null.
            get { return m_Contexts.Count > 0 ? m_Contexts.Peek() : null; }
        }

        public void PushThemeContext(Context pContext)
        {
            m_Contexts.Push(pContext);
        }

        public void PopThemeContext()
        {
            // Stack.Pop throws InvalidOperationException when the stack is empty.
            m_Contexts.Pop();
        }

        public void LoadThemeIndex(string pTheme)
        {
            // Resources.Load takes a path relative to a Resources folder, without extension.
            TextAsset lIndex = Resources.Load<TextAsset>(pTheme + "/" + kIndexName);
            if (lIndex == null)
            {
                // A missing index leaves any earlier list for this theme in place.
                Debug.LogError("[ResMan] No index for theme " + pTheme);
                return;
            }
            List<string> lFiles = new List<string>();
            foreach (string lLine in lIndex.text.Split('\n'))
            {
                // Trimming also strips the carriage return of CRLF line ends; blank lines are
                // skipped.
                if (lLine.Trim().Length > 0)
                {
                    lFiles.Add(lLine.Trim());
                }
            }
            // Reloading a theme replaces its file list but keeps its place in the order.
            if (!m_Themes.Contains(pTheme))
            {
                m_Themes.Add(pTheme);
            }
            m_ThemeFiles[pTheme] = lFiles.ToArray();
            m_ThemeFileSets[pTheme] = new HashSet<string>(lFiles);
        }

        public string[] GetListOfLoadedThemes()
        {
            return m_Themes.ToArray();
        }

        public bool TryGetLoadedThemeFiles(string pTheme, out string[] pPaths)
        {
            return m_ThemeFiles.TryGetValue(pTheme, out pPaths);
        }

        public bool HasFile(string pTheme, string pPath)
        {
            HashSet<string> lFiles;
            // FindTheme can return null, and a Dictionary lookup with a null key throws, so nulls
            // answer false first. Paths must match an index line exactly, case included.
            return pTheme != null && pPath != null && m_ThemeFileSets.TryGetValue(pTheme, out lFiles) && lFiles.Contains(pPath);
        }

        public bool HasFile(Context pContext, string pPath)
        {
            return FindTheme(pContext, pPath) != null;
        }

        public T LoadObject<T>(string pPath) where T : Object
        {
            return LoadObjectWithContext<T>(currentContext, pPath);
        }

        public T LoadObjectWithContext<T>(Context pContext, string pPath) where T : Object
        {
            T lObject;
            TryLoadObjectWithContext(pContext, pPath, out lObject);
            return lObject;
        }

        public bool TryLoadObjectWithContext<T>(Context pContext, string pPath, out T pObject) where T : Object
        {
            return TryLoadObjectWithTheme(FindTheme(pContext, pPath), pPath, out pObject);
        }

        public T LoadObjectWithTheme<T>(string pTheme, string pPath) where T : Object
        {
            T lObject;
            TryLoadObjectWithTheme(pTheme, pPath, out lObject);
            return lObject;
        }

        // A component type is taken from the loaded prefab, as Resources.Load does.
        public bool TryLoadObjectWithTheme<T>(string pTheme, string pPath, out T pObject) where T : Object
        {
            pObject = null;
            if (!HasFile(pTheme, pPath))
            {
                return false;
            }
            int lExtension = pPath.LastIndexOf('.');
            // Only the last extension is cut, and only when its dot comes after the last slash:
            // theme "Base" with "Prefabs/Coin.prefab" loads "Base/Prefabs/Coin".
            string lPath = pTheme + "/" + (lExtension > pPath.LastIndexOf('/') ? pPath.Substring(0, lExtension) : pPath);
            if (m_LogLoads)
            {
                Debug.Log("[ResMan] Load " + lPath);
            }
            Object lAsset = Resources.Load(lPath);
            GameObject lGameObject = lAsset as GameObject;
            if (lGameObject != null && typeof(Component).IsAssignableFrom(typeof(T)))
            {
                // GetComponent returns null when the prefab lacks the component, and the method
                // then reports false.
                lAsset = lGameObject.GetComponent(typeof(T));
            }
            pObject = lAsset as T;
            return pObject != null;
        }

        // The file name of an asset path, without its folder and extensions: "Prefabs/Pickups/Coin.model.prefab" is "Coin".
        public static string PrettyAssetName(string pPath)
        {
            if (string.IsNullOrEmpty(pPath))
            {
                return pPath;
            }
            string lName = pPath.Substring(pPath.LastIndexOf('/') + 1);
            int lDot = lName.IndexOf('.');
            // A name that starts with a dot, such as ".cfg", is kept whole, because dot index 0
            // fails the test.
            return lDot > 0 ? lName.Substring(0, lDot) : lName;
        }

        private string FindTheme(Context pContext, string pPath)
        {
            // Walks the context from its last theme down, so with themes "Base" then "Winter", a
            // file present in both comes from "Winter". A null context searches nothing.
            for (int i = (pContext == null ? 0 : pContext.count) - 1; i >= 0; i--)
            {
                if (HasFile(pContext[i], pPath))
                {
                    return pContext[i];
                }
            }
            return null;
        }
    }
}
