/*
 * Detects a crash during a guarded operation by persisting a check flag across it: setCheckFlag
 * raises the flag, a coroutine started by beginCheck clears it after five seconds, and a flag
 * still set at the next Start turns the whitelist on. A server trigger index decides when a check
 * is due, which is whenever the local index is below it, and a server index of 0 disables the
 * detector. isWhitelisted lets every item through unless the whitelist is active and loaded.
 */
using System.Collections.Generic;
using BrivaRo.Metrics;
using UnityEngine;

namespace BrivaRo.Adverts
{
    public class WebViewCrashDetector : SingletonMonoBehaviour<WebViewCrashDetector>
    {
        const bool DEFAULT_WHITELIST_RESPONSE = true;

        const string CHECK_FLAG_KEY = "CrashCheckActive";
        const string LOCAL_TRIGGER_INDEX_KEY = "LocalTriggerIndex";
        const int CHECK_DELAY_SECONDS = 5;

        /// <summary>
        /// -1 means no server index has been received yet; 0 means the server has disabled the
        /// detector.
        /// </summary>
        int _serverTriggerIndex = -1;
        int _localTriggerIndex = -1;

        List<string> _whiteList;
        bool _whitelistActive;
        bool _isDisabledByServer;

        public void Start()
        {
            DontDestroyOnLoad(gameObject);
            // When no index is stored it starts at -1, so any positive server index makes a check
            // due.
            if (!User.Instance.GetSetting(LOCAL_TRIGGER_INDEX_KEY, out _localTriggerIndex))
            {
                _localTriggerIndex = -1;
            }

            Debug.Log("WebViewCrashDetector: LocalTriggerIndex is " + _localTriggerIndex);

            bool lStoredFlag = false;
            if (User.Instance.GetSetting(CHECK_FLAG_KEY, out lStoredFlag))
            {
                if (lStoredFlag)
                {
                    Debug.Log("WebViewCrashDetector: Check flag is still set. Crash detected. Hold on to your hats! She's going down!");
                    _whitelistActive = true;

                }
                else
                {
                    Debug.Log("WebViewCrashDetector: Check flag is deactivated. A crash did not occur during a previous check.");
                    _whitelistActive = false;
                }
            }
            else
            {
                Debug.Log("WebViewCrashDetector: Check flag was never set. Must be a clean install/data clear/update from 1.02");
            }
        }

        /// <summary>
        /// Splits on '|' and drops the first element, so "tag|a|b" leaves a and b; any earlier list
        /// is replaced.
        /// </summary>
        public void setWhitelist(string serverFlag)
        {
            if (_whiteList == null)
            {
                _whiteList = new List<string>();

            }
            _whiteList.Clear();
            _whiteList.AddRange(serverFlag.Split('|'));
            _whiteList.RemoveAt(0);
        }

        public void setServerTriggerIndex(int index)
        {
            if (index == 0)
            {
                _isDisabledByServer = true;
                _localTriggerIndex = 0;
                _serverTriggerIndex = 0;
                User.Instance.SetSetting(CHECK_FLAG_KEY, false);
            }
            else
            {
                _serverTriggerIndex = index;

                // A server index above the last one checked clears a crash found earlier: local 3
                // with server 4 switches the whitelist off.
                if (_serverTriggerIndex > _localTriggerIndex)
                {
                    _whitelistActive = false;
                    User.Instance.SetSetting(CHECK_FLAG_KEY, false);
                }
            }
        }

        public bool isWhitelisted(string item)
        {
            return _isDisabledByServer || !_whitelistActive || _whiteList == null || _whiteList.Contains(item.ToLower());
        }

        public void setCheckFlag()
        {
            // Raises the local index to the server's before setting the flag, so each server index
            // is checked only once.
            if (_localTriggerIndex < _serverTriggerIndex && !_isDisabledByServer)
            {
                _localTriggerIndex = _serverTriggerIndex;
                User.Instance.SetSetting(LOCAL_TRIGGER_INDEX_KEY , _localTriggerIndex);
                User.Instance.SetSetting(CHECK_FLAG_KEY, true);
            }
        }

        public void beginCheck()
        {
            // Starts only while the local index is below the server's, so it has effect only when
            // called before setCheckFlag raises the local index.
            if (_localTriggerIndex < _serverTriggerIndex && !_isDisabledByServer)
            {
                StartCoroutine(delayedFlagCheck());
            }
        }

        private System.Collections.IEnumerator delayedFlagCheck()
        {
            // If the app dies during this delay, the flag stays set and the next Start treats that
            // as a crash.
            yield return new UnityEngine.WaitForSeconds(CHECK_DELAY_SECONDS);
            User.Instance.SetSetting(CHECK_FLAG_KEY, false);
        }
    }
}
