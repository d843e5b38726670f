using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Pause and resume, from the host's scene 1: the HUD's pause button, or leaving the app mid-run, stops the run's
    // clock; the pause menu's exit asks first, and the next run from the main menu goes on as a run does; the back button
    // resumes.
    public class PauseTests : HostGame
    {
        private static void StartRun()
        {
            StartGame();
            Send("MainMenuScreen", "Callback_StartGame");
            Step(30);
            // Thirty frames, one second, put the game into the Endless state.
            Assert.Equal(GameController.State.Endless, GameController.Instance.state);
        }

        [Fact]
        public void ThePauseButtonStopsTheRunTheBackButtonResumesItAndExitAsksBeforeLeavingForTheNextRun()
        {
            // A player past the tutorial, to whom the main menu offers the starter pack after a run.
            PlayerPrefs.SetInt("TutorialComplete", 1);
            // TutorialComplete is set before the start, so the saved setting is read when the game
            // loads.
            StartRun();
            Send("HUDEndlessPage", "ButtonPause");
            Step(2);
            // A time scale of 0 stops the run's clock while frames go on being stepped.
            Assert.Equal(0f, Time.timeScale);
            Assert.True(Shown("PauseInternal"));
            Assert.False(Shown("HUDInternal"));
            // The pause menu's daily word table has one child for each letter of the word.
            Assert.Equal(LetterPickupManager.Instance.CurrentWord.Length, Field<DailyWordDisplay>(UISingletonScreen<PauseMenu>.Instance, "m_DailyWord").transform.Find("Table").childCount);

            // The device's back key: GameController hands it to the screen on top.
            Input.ReleaseKey(KeyCode.Escape);
            // One frame lets GameController read the released key and hand it to the pause menu.
            Step(1);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(Shown("PauseInternal"));
            Assert.True(Shown("HUDInternal"));

            // Some way on, exit asks its question at the first press; yes leaves the run for the main menu.
            Step(300);
            Send("HUDEndlessPage", "ButtonPause");
            Send("PauseMenu", "PauseMenuExitCallback");
            // The first press only asks, and the run goes on in the Endless state until yes.
            Assert.True(UISingletonScreen<Message>.Instance.m_YesNoGroup.activeSelf);
            Assert.Equal(LocalisationManager.Instance.GetLocalisation("QuitMessage"), UI.Instance.GetLabel("ManagedLabel MessageMessage").text);
            Assert.Equal(GameController.State.Endless, GameController.Instance.state);
            Send("Message", "OnTickPressed");
            Assert.True(StepUntil(() => GameController.Instance.state == GameController.State.MainMenu, 120));
            // Leaving for the main menu puts the time scale back to 1.
            Assert.Equal(1f, Time.timeScale);

            // The next run, started under the message that the main menu shows (the troll shows in it a second later), takes the
            // coins in the troll's lane.
            Assert.True(StepUntil(() => Shown("StarterPackPromo"), 300));
            // Sixty frames, one second, for the troll to show under the promo.
            Step(60);
            Send("MainMenuScreen", "Callback_StartGame");
            // Coins mean the new run is moving in the troll's lane. Up to 900 frames, thirty
            // seconds.
            Assert.True(StepUntil(() => UI.Instance.m_Coins > 0, 900));
        }

        [Fact]
        public void LeavingTheAppPausesARunningRunButNotTheMainMenu()
        {
            StartGame();
            Send("GameController", "OnApplicationPause", true);
            Send("GameController", "OnApplicationPause", false);
            // In the main menu, leaving and coming back changes nothing.
            Assert.Equal(1f, Time.timeScale);
            Assert.False(UISingletonScreen<PauseMenu>.Instance.IsScreenActive);

            Send("MainMenuScreen", "Callback_StartGame");
            Step(30);
            Send("GameController", "OnApplicationPause", true);
            Assert.Equal(0f, Time.timeScale);
            Send("GameController", "OnApplicationPause", false);
            // Coming back mid-run keeps the run stopped under the pause menu until the player
            // resumes it.
            Assert.Equal(0f, Time.timeScale);
            Assert.True(UISingletonScreen<PauseMenu>.Instance.IsScreenActive);
            Assert.True(Shown("PauseInternal"));
        }
    }
}
