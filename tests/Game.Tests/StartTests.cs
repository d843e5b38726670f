using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    // Job 1, the start: the host's two scenes, from the landing scene through the loading screen to the main menu; the
    // settings that the first start writes are read back, not written again, by the next start.
    public class StartTests : Player
    {
        [Fact]
        public void TheGameLoadsToTheMainMenuAndTheNextStartReadsTheSavedSettings()
        {
            Start();
            Assert.True(UISingletonScreen<MainMenuScreen>.Instance.IsScreenActive);
            Assert.False(UISingletonScreen<LoadingScreen>.Instance.IsScreenActive);
            ClippedProgressBar lBar = (ClippedProgressBar)typeof(LoadingScreen).GetField("progressBar", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(UISingletonScreen<LoadingScreen>.Instance);
            Assert.Equal(1f, lBar.value);
            User.Instance.GetSetting("FirstPlayedDate", out long lFirstPlayed);
            User.Instance.GetSetting("Boost_Skateboard", out int lBoards);
            User.Instance.GetSetting("Currency_Gems", out int lGems);
            Assert.Equal(new[] { 4, 5 }, new[] { lBoards, lGems });
            User.Instance.SetSetting("Boost_Skateboard", 3);
            PlayerLoop.Step(1f / 30f);

            // The next start, from the saved file alone.
            string lNext = Path.Combine(Application.persistentDataPath, "next");
            Directory.CreateDirectory(lNext);
            File.Copy(Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"), Path.Combine(lNext, "PlayerPrefs.json"));
            PlayerLoop.Reset();
            Application.persistentDataPath = lNext;
            Start();
            User.Instance.GetSetting("FirstPlayedDate", out long lFirstPlayedAgain);
            User.Instance.GetSetting("Boost_Skateboard", out lBoards);
            User.Instance.GetSetting("Currency_Gems", out lGems);
            Assert.Equal(lFirstPlayed, lFirstPlayedAgain);
            Assert.Equal(new[] { 3, 5 }, new[] { lBoards, lGems });
        }

        // Scenes 0 and 1 as the host registers them, stepped from scene 0 until the main menu.
        private static void Start()
        {
            PlayerLoop.RegisterScene(0, "Landing", Program.BuildLandingScene);
            PlayerLoop.RegisterScene(1, "Game", Program.BuildGameScene);
            SceneManager.LoadScene(0);
            for (int i = 0; i < 300 && GameController.Instance?.state != GameController.State.MainMenu; i++)
            {
                PlayerLoop.Step(1f / 30f);
            }
            Assert.Equal(GameController.State.MainMenu, GameController.Instance.state);
        }
    }
}
