// Stand-in for UnityEngine.Application (Unity engine): the player's folders and facts; the host sets persistentDataPath.
using System;
using System.IO;
using System.Net.NetworkInformation;

namespace UnityEngine
{
    public static class Application
    {
        private static string s_PersistentDataPath;

        public static bool isPlaying
        {
            get { return true; }
        }

        public static bool isEditor
        {
            get { return false; }
        }

        public static string version
        {
            // The value is fixed here, while Unity reads the version from the player settings.
            get { return "1.0"; }
        }

        public static string productName
        {
            get { return "Miderel"; }
        }

        public static int targetFrameRate { get; set; } = -1;

        // The device's language: English unless the host sets another.
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

        // Whether this machine has a network connection.
        public static NetworkReachability internetReachability
        {
            get { return NetworkInterface.GetIsNetworkAvailable() ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable; }
        }

        // The project's src/ folder, found above the running program.
        public static string dataPath
        {
            get
            {
                for (DirectoryInfo lFolder = new DirectoryInfo(AppContext.BaseDirectory); lFolder != null; lFolder = lFolder.Parent)
                {
                    if (File.Exists(Path.Combine(lFolder.FullName, "src", "Game.csproj")))
                    {
                        return Path.Combine(lFolder.FullName, "src");
                    }
                }
                return AppContext.BaseDirectory;
            }
        }

        public static string streamingAssetsPath
        {
            get { return Path.Combine(dataPath, "StreamingAssets"); }
        }

        public static string persistentDataPath
        {
            get
            {
                if (s_PersistentDataPath == null)
                {
                    s_PersistentDataPath = Path.Combine(Path.GetTempPath(), "Miderel");
                }
                Directory.CreateDirectory(s_PersistentDataPath);
                return s_PersistentDataPath;
            }
            // Unity's persistentDataPath is read-only, so this setter has no counterpart there.
            set { s_PersistentDataPath = value; }
        }

        // The player ends as on the host's quit.
        public static void Quit()
        {
            PlayerLoop.Quit();
        }

        public static void OpenURL(string url)
        {
            // The URL is only logged here, while Unity opens it in the device's browser.
            Debug.Log("OpenURL: " + url);
        }
    }
}
