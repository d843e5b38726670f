using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Job 8, pause and resume, from the host's scene 1: the HUD's pause button, or leaving the app mid-run, stops the run's
    // clock; the pause menu's exit asks first; the back button resumes.
    public class PauseTests : HostGame
    {
        private static void StartRun()
        {
            StartGame();
            Send("MainMenuScreen", "Callback_StartGame");
            Step(30);
            Assert.Equal(GameController.State.Endless, GameController.Instance.state);
        }

        [Fact]
        public void ThePauseButtonStopsTheRunTheBackButtonResumesItAndExitAsksBeforeLeaving()
        {
            StartRun();
            Send("HUDEndlessPage", "ButtonPause");
            Step(2);
            Assert.Equal(0f, Time.timeScale);
            Assert.True(Shown("PauseInternal"));
            Assert.False(Shown("HUDInternal"));
            Assert.Equal(LetterPickupManager.Instance.CurrentWord.Length, Field<DailyWordDisplay>(UISingletonScreen<PauseMenu>.Instance, "m_DailyWord").transform.Find("Table").childCount);

            // The device's back key: GameController hands it to the screen on top.
            Input.ReleaseKey(KeyCode.Escape);
            Step(1);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(Shown("PauseInternal"));
            Assert.True(Shown("HUDInternal"));

            // Exit asks its question at the first press; yes leaves the run for the main menu.
            Send("HUDEndlessPage", "ButtonPause");
            Send("PauseMenu", "PauseMenuExitCallback");
            Assert.True(UISingletonScreen<Message>.Instance.m_YesNoGroup.activeSelf);
            Assert.Equal(LocalisationManager.Instance.GetLocalisation("QuitMessage"), UI.Instance.GetLabel("ManagedLabel MessageMessage").text);
            Assert.Equal(GameController.State.Endless, GameController.Instance.state);
            Send("Message", "OnTickPressed");
            Assert.True(StepUntil(() => GameController.Instance.state == GameController.State.MainMenu, 120));
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void LeavingTheAppPausesARunningRunButNotTheMainMenu()
        {
            StartGame();
            Send("GameController", "OnApplicationPause", true);
            Send("GameController", "OnApplicationPause", false);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(UISingletonScreen<PauseMenu>.Instance.IsScreenActive);

            Send("MainMenuScreen", "Callback_StartGame");
            Step(30);
            Send("GameController", "OnApplicationPause", true);
            Assert.Equal(0f, Time.timeScale);
            Send("GameController", "OnApplicationPause", false);
            Assert.Equal(0f, Time.timeScale);
            Assert.True(UISingletonScreen<PauseMenu>.Instance.IsScreenActive);
            Assert.True(Shown("PauseInternal"));
        }
    }
}
