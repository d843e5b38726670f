using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Pause and resume: the HUD's pause button stops the run's clock and the music; the back button resumes both.
    public class PauseTests : Player
    {
        [Fact]
        public void ThePauseButtonStopsTheGameAndTheBackButtonResumesIt()
        {
            RunScene.Add<User>();
            RunScene.Add<LocalisationManager>();
            GameController lGame = RunScene.Game();
            ((Behaviour)new GameObject("LetterPickupManager").AddComponent(typeof(UI).Assembly.GetType("LetterPickupManager"))).enabled = false;
            GameObject lMusicObject = new GameObject("Music");
            AudioSource lSource = lMusicObject.AddComponent<AudioSource>();
            lMusicObject.AddComponent<MusicBehaviour>();
            lSource.clip = new AudioClip();
            lSource.loop = true;
            lSource.Play();
            Transform lRoot = RunScene.Root("PauseInternal", "Resume", "HUDInternal");
            RunScene.Ui(lRoot);
            HUDEndlessPage lHud = RunScene.Screen<HUDEndlessPage>(lRoot.GetComponentInChildren<UI>());
            PauseMenu lPause = RunScene.Screen<PauseMenu>(lHud.UiInstance);
            GameObject lAvailable = new GameObject("DailyAvailable");
            GameObject lUnavailable = new GameObject("DailyUnavailable");
            lAvailable.transform.parent = lUnavailable.transform.parent = lPause.transform;
            typeof(PauseMenu).GetField("m_DailyAvailable", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(lPause, lAvailable);
            typeof(PauseMenu).GetField("m_DailyUnavailable", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(lPause, lUnavailable);

            lHud.gameObject.SendMessage("ButtonPause");
            RunScene.Step(40);
            Assert.Equal(0f, Time.timeScale);
            Assert.True(lHud.UiInstance.GetPanel("PauseInternal").gameObject.activeSelf);
            Assert.True(lPause.IsScreenActive);
            Assert.False(lAvailable.activeSelf);
            Assert.True(lUnavailable.activeSelf);
            Assert.False(lSource.isPlaying);

            // The device's back key: GameController hands it to the screen on top.
            lGame.BackButtonFN();
            Assert.Equal(1f, Time.timeScale);
            Assert.False(lHud.UiInstance.GetPanel("PauseInternal").gameObject.activeSelf);
            Assert.False(lPause.IsScreenActive);
            Assert.True(lSource.isPlaying);
        }
    }
}
