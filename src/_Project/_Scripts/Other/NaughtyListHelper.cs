using System;
using System.Collections;
using System.Collections.Generic;
using PathologicalGames;
using UnityEngine;

namespace Ixletor.Utils
{
    /// <summary>
    /// The word list loads asynchronously after Awake. Until it has loaded, CheckForNaughtyWords
    /// and IsOnNaughtyList throw.
    /// </summary>
    public class NaughtyListHelper : SingletonMonoBehaviour<NaughtyListHelper>
    {
        private List<string> m_NaughtyList;

        public override void Awake() {
			base.Awake();
            StartCoroutine(_LoadNaughtyList());
        }

        IEnumerator _LoadNaughtyList() {
            var lData = new WWW(Application.streamingAssetsPath + "/NaughtyList.txt");
            yield return lData;
            if (string.IsNullOrEmpty(lData.error))
                _ProcessNaughtyList(lData.text);
            else
                Debug.LogError("Error reading naughty list: " + lData.error);
        }

        void _ProcessNaughtyList(string lLoadedText) {
            // Split always yields at least one entry, so the first and last lookups in the log
            // below stay in range.
            m_NaughtyList = new List<string>( lLoadedText.Split('\n') );
            for (int i=0;i< m_NaughtyList.Count;i++)
                m_NaughtyList[i] = m_NaughtyList[i].Replace("\r", ""); // # windows, have to strip out
            Debug.Log(string.Format("Naughty List reads {0} bad words longfrom ({1}) to ({2}).", m_NaughtyList.Count,m_NaughtyList[0] ,m_NaughtyList[m_NaughtyList.Count-1]));
        }

        /// <summary>
        ///  This is intended for determining if a string contains naughty words,
        ///  will return truth in the event that this string even once hits a naughty word.
        /// </summary>
        /// <param name="lValue">Text to be checked</param>
        /// <returns>Flags if a naughty word was witnessed</returns>
        public bool IsOnNaughtyList(string lValue)
        {
            return !string.IsNullOrEmpty(CheckForNaughtyWords(lValue));
        }

        /// <summary>
        /// Variant of IsOnNaughtyList() that returns the naughty word on the list.
        /// </summary>
        /// <param name="lValue"></param>
        /// <returns></returns>
        public string CheckForNaughtyWords(string lValue)
        {
            if (m_NaughtyList == null)
                throw new Exception("NaughtyList does not exist, something has gone terribly wrong here.");
            // lValue must be non-null, because Trim throws on null. Entries are compared whole,
            // ordinal and case-insensitive, so an entry is never found as a substring inside a
            // longer word.
            lValue = lValue.Trim();
            // Check for naughty via complete string
            for (int i = 0; i < m_NaughtyList.Count; i++) {
                if (lValue.Equals(m_NaughtyList[i], StringComparison.OrdinalIgnoreCase))
                    return m_NaughtyList[i];
            }

            // Check if it contains a naughty as a singular word (slow)
            if (lValue.Contains(" ")) {
                // Splits on spaces only, so punctuation and tabs stay attached: "bad," is compared
                // as written. Each word has no spaces, so the recursion goes only one level deep.
                string[] words = lValue.Split(' ');
                for (int i = 0; i < words.Length; ++i) {
                    string result = CheckForNaughtyWords(words[i]);
                    if (!string.IsNullOrEmpty(result))
                        return result;
                }
            }
            return null;
        }
    }
}
