using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Pause and resume: the HUD's pause button, or leaving the app mid-run, stops the run's clock and the music; the
    // back button resumes both.
    public class PauseTests : Player
    {
        private GameController m_Game;
        private HUDEndlessPage m_Hud;
        private PauseMenu m_Pause;
        private AudioSource m_Music;

        private void Arrange()
        {
            RunScene.Add<User>();
            RunScene.Add<LocalisationManager>();
            m_Game = RunScene.Game();
            ((Behaviour)new GameObject("LetterPickupManager").AddComponent(typeof(UI).Assembly.GetType("LetterPickupManager"))).enabled = false;
            GameObject lMusicObject = new GameObject("Music");
            m_Music = lMusicObject.AddComponent<AudioSource>();
            lMusicObject.AddComponent<MusicBehaviour>();
            m_Music.clip = new AudioClip();
            m_Music.loop = true;
            m_Music.Play();
            Transform lRoot = RunScene.Root("PauseInternal", "Resume", "HUDInternal", "GrindCombo");
            GameObject lMultiplier = RunScene.Child(lRoot.Find("HUDInternal"), "ManagedLabel ScoreMultiplier");
            lMultiplier.AddComponent<UILabel>();
            lMultiplier.AddComponent<TweenColor>();
            lRoot.Find("GrindCombo").gameObject.AddComponent<GrindComboPage>();
            RunScene.Child(lRoot.Find("GrindCombo"), "RailScore");
            UI lUi = RunScene.Ui(lRoot);
            m_Hud = RunScene.Wire(RunScene.Screen<HUDEndlessPage>(lUi), 1);
            m_Pause = RunScene.Screen<PauseMenu>(lUi);
            foreach (string lField in new[] { "m_DailyAvailable", "m_DailyUnavailable" })
            {
                typeof(PauseMenu).GetField(lField, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(m_Pause, RunScene.Child(m_Pause.transform, lField));
            }
        }

        private bool PanelShown(string pName)
        {
            return m_Hud.UiInstance.GetPanel(pName).gameObject.activeSelf;
        }

        [Fact]
        public void ThePauseButtonStopsTheGameAndTheBackButtonResumesIt()
        {
            Arrange();
            m_Hud.ShowMenu();
            m_Hud.gameObject.SendMessage("ButtonPause");
            RunScene.Step(40);
            Assert.Equal(0f, Time.timeScale);
            Assert.True(PanelShown("PauseInternal"));
            Assert.True(m_Pause.IsScreenActive);
            Assert.False(PanelShown("HUDInternal"));
            Assert.True(m_Pause.transform.Find("m_DailyUnavailable").gameObject.activeSelf);
            Assert.False(m_Music.isPlaying);

            // The device's back key: GameController hands it to the screen on top.
            m_Game.BackButtonFN();
            Assert.Equal(1f, Time.timeScale);
            Assert.False(PanelShown("PauseInternal"));
            Assert.False(m_Pause.IsScreenActive);
            Assert.True(m_Hud.IsScreenActive);
            Assert.True(PanelShown("HUDInternal"));
            Assert.True(m_Music.isPlaying);
        }

        [Fact]
        public void ComingBackToTheAppPausesARunningRunButNotAStoppedOne()
        {
            Arrange();
            RunScene.Idle<SwipeInterpreter>();
            RunScene.Idle<MiderelAdverts>();
            MiderelController lMiderel = RunScene.Idle<MiderelController>();
            m_Game.stats.LoadStats();
            m_Game.StartEndless();

            // Miderel has crashed (stopped): leaving and coming back changes nothing.
            m_Game.gameObject.SendMessage("OnApplicationPause", true);
            m_Game.gameObject.SendMessage("OnApplicationPause", false);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(m_Pause.IsScreenActive);

            typeof(MiderelController).GetField("m_State", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(lMiderel, MiderelController.eState.Running);
            m_Game.gameObject.SendMessage("OnApplicationPause", true);
            Assert.Equal(0f, Time.timeScale);
            m_Game.gameObject.SendMessage("OnApplicationPause", false);
            Assert.Equal(0f, Time.timeScale);
            Assert.True(m_Pause.IsScreenActive);
            Assert.True(PanelShown("PauseInternal"));
        }
    }
}
