using System;
using System.Collections.Generic;
using System.IO;
using BrivaRo.Metrics;
using ResourceMan;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The maker's libraries: ResMan loads the themes' assets, MetricsManager hands events to the metrics modules.
    public class MakerLibraryTests : Player
    {
        // Themes are folders of the Resources: the test writes two for itself and removes them after.
        [Fact]
        public void ResManLoadsAnAssetFromTheLastThemeOfTheContextThatHoldsIt()
        {
            string lCore = "TestCore" + Guid.NewGuid().ToString("N");
            string lCity = "TestCity" + Guid.NewGuid().ToString("N");
            try
            {
                WriteTheme(lCore, "Data/Speed.txt", "core speed", "Data/Sky.txt", "core sky");
                WriteTheme(lCity, "Data/Speed.txt", "city speed");
                ResMan.Instance = new ResMan(false);
                ResMan.Instance.LoadThemeIndex(lCore);
                ResMan.Instance.LoadThemeIndex(lCity);
                Context lContext = new Context { themes = new[] { lCore, lCity } };

                Assert.Equal(new[] { lCore, lCity }, ResMan.Instance.GetListOfLoadedThemes());
                Assert.Equal("city speed", ResMan.Instance.LoadObjectWithContext<TextAsset>(lContext, "Data/Speed.txt").text);
                Assert.Equal("core sky", ResMan.Instance.LoadObjectWithContext<TextAsset>(lContext, "Data/Sky.txt").text);
                Assert.False(ResMan.Instance.HasFile(lCity, "Data/Sky.txt"));
                Assert.False(ResMan.Instance.TryLoadObjectWithContext(lContext, "Data/Rain.txt", out TextAsset lRain));
                Assert.Null(lRain);

                ResMan.Instance.PushThemeContext(new Context { themes = new[] { lCity, lCore } });
                Assert.Equal("core speed", ResMan.Instance.LoadObject<TextAsset>("Data/Speed.txt").text);
                ResMan.Instance.PopThemeContext();
                Assert.Equal("Bridge", ResMan.PrettyAssetName("Prefabs/Track Prefabs/Bridge.model.prefab"));
            }
            finally
            {
                foreach (string lTheme in new[] { lCore, lCity })
                {
                    string lFolder = Path.Combine(Application.dataPath, "Resources", lTheme);
                    if (Directory.Exists(lFolder))
                    {
                        Directory.Delete(lFolder, true);
                    }
                }
            }
        }

        [Fact]
        public void MetricsManagerHandsEachEventToEveryModuleOnceAwake()
        {
            RecordingModule.s_Events.Clear();
            MetricsManager.LogEvent("Misc", "Dropped");

            new GameObject("Metrics").AddComponent<MetricsManager>();
            MetricsManager.LogEvent("Misc", "Rate_Yes", new Dictionary<string, object> { { "Count", 1 } });

            Assert.Equal(new[] { "Misc/Rate_Yes" }, RecordingModule.s_Events);
        }

        public class RecordingModule : MetricsModule
        {
            public static readonly List<string> s_Events = new List<string>();

            public override void LogEvent(string lCategory, string lName, Dictionary<string, object> lParams)
            {
                s_Events.Add(lCategory + "/" + lName);
            }
        }

        // Writes each file (path, text) of a theme and the theme's index that lists them.
        private static void WriteTheme(string pTheme, params string[] pFiles)
        {
            string lFolder = Path.Combine(Application.dataPath, "Resources", pTheme);
            List<string> lIndex = new List<string>();
            for (int i = 0; i < pFiles.Length; i += 2)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(lFolder, pFiles[i])));
                File.WriteAllText(Path.Combine(lFolder, pFiles[i]), pFiles[i + 1]);
                lIndex.Add(pFiles[i]);
            }
            File.WriteAllText(Path.Combine(lFolder, "ResManIndex.txt"), string.Join("\n", lIndex));
        }
    }
}
