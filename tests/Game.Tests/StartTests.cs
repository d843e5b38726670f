using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    // Job 1, the start: the landing scene hands on to the game scene, whose User keeps the player's settings on disk,
    // and the loading screen shows the progress it is given.
    public class StartTests : Player
    {
        [Fact]
        public void LandingSceneLoadsTheGameSceneWhoseUserSavesAndReloadsTheSettings()
        {
            UITexture lScreen = Start();
            Assert.NotNull(lScreen.mainTexture);
            User.Instance.GetSetting("Currency_Gems", out int lGems);
            Assert.Equal(5, lGems);
            User.Instance.IncrementSetting("Currency_Gems", 3);
            User.Instance.SetSetting("BestScore", 1200);
            PlayerLoop.Step(1f / 30f);

            // The next start, from the saved file alone.
            string lNext = Path.Combine(Application.persistentDataPath, "next");
            Directory.CreateDirectory(lNext);
            File.Copy(Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"), Path.Combine(lNext, "PlayerPrefs.json"));
            PlayerLoop.Reset();
            Application.persistentDataPath = lNext;
            Start();
            User.Instance.GetSetting("Currency_Gems", out lGems);
            User.Instance.GetSetting("BestScore", out int lBest);
            Assert.Equal(new[] { 8, 1200 }, new[] { lGems, lBest });
        }

        [Fact]
        public void LoadingScreenBarFollowsTheLoadingProgress()
        {
            GameObject lPanel = new GameObject("Loading");
            lPanel.AddComponent<UIPanel>();
            LoadingScreen lLoading = lPanel.AddComponent<LoadingScreen>();
            ClippedProgressBar lBar = new GameObject("Bar").AddComponent<ClippedProgressBar>();
            Set(lLoading, "progressBar", lBar);
            Set(lLoading, "m_ScreenTexture", lPanel.AddComponent<UITexture>());
            Set(lBar, "m_ClippingPanel", new GameObject("Clip").AddComponent<UIPanel>());
            PlayerLoop.Step(1f / 30f);

            lLoading.SetLoadingProgress(0.25f);
            PlayerLoop.Step(1f / 30f);
            Assert.Equal(0.25f, lBar.value);
            lLoading.SetLoadingProgress(1f);
            PlayerLoop.Step(1f / 30f);
            Assert.Equal(1f, lBar.value);
        }

        // Scenes 0 and 1 as the host registers them (scene 1 here holds the User only), from scene 0 on.
        private static UITexture Start()
        {
            UITexture lScreen = null;
            PlayerLoop.RegisterScene(0, "Landing", () =>
            {
                LandingSceneController lLanding = new GameObject("LandingSceneController").AddComponent<LandingSceneController>();
                Set(lLanding, "m_ScreenTexture", lScreen = new GameObject("ScreenTexture").AddComponent<UITexture>());
                Set(lLanding, "m_WorldScreen", new Texture2D());
            });
            PlayerLoop.RegisterScene(1, "Game", () => new GameObject("User").AddComponent<User>());
            SceneManager.LoadScene(0);
            for (int i = 0; i < 3; i++)
            {
                PlayerLoop.Step(1f / 30f);
            }
            Assert.NotNull(User.Instance);
            return lScreen;
        }

        private static void Set(object pTarget, string pField, object pValue)
        {
            pTarget.GetType().GetField(pField, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(pTarget, pValue);
        }
    }
}
