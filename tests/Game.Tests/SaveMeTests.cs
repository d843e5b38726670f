using Xunit;

namespace Game.Tests
{
    // Save me, from the host's scene 1: after a crash the save-me screen offers to go on for gems.
    public class SaveMeTests : HostGame
    {
        private static void Crash(int pGems)
        {
            StartGame();
            User.Instance.SetSetting("Currency_Gems", pGems);
            Send("MainMenuScreen", "Callback_StartGame");
            Step(30);
            Swipe(-1f);
            Assert.True(StepUntil(() => UISingletonScreen<SaveMeScreen>.Instance.IsScreenActive, 600));
            Step(1);
        }

        // Too few gems: the gems offer sells the shipped gem pack, whose purchase ends unpaid; closed, the countdown goes on,
        // and the skip button ends it at once.
        [Fact]
        public void WithTooFewGemsTheGemPackOfferedEndsUnpaidAndTheCountdownGoesOnTillASkipEndsItAtTheScoreScreen()
        {
            Crash(0);
            Send("SaveMeScreen", "SaveMeWithGems");
            Assert.Equal(0, Setting("Currency_Gems"));
            Assert.True(UISingletonScreen<SaveMeScreen>.Instance.IsScreenActive);

            Send("SaveMeGemsPopup", "ShowMenu", 1);
            Assert.True(Shown("SaveMeGemsInternal"));
            Assert.Equal("x50", UISingletonScreen<SaveMeGemsPopup>.Instance.quantity.text);
            Send("buyButton", "OnClick");
            Assert.Equal(0, Setting("Currency_Gems"));
            Send("SaveMeGemsPopup", "CloseButtonPressed");
            Assert.True(UISingletonScreen<SaveMeScreen>.Instance.IsScreenActive);
            Send("SaveMeScreen", "SaveMeSkip");
            Assert.True(UISingletonScreen<ScoreEndFlow>.Instance.IsScreenActive);
            Step(90);
            Assert.Equal(GameController.State.Result, GameController.Instance.state);
            Assert.Equal(6, Setting("Currency_Coins"));
        }

        // The price starts again at each run: after a save at 1 gem, a run played again from the pause menu is saved for 1.
        [Fact]
        public void PayingAGemSavesTheRunAndDoublesTheNextPriceTillTheNextRun()
        {
            Crash(3);
            UILabel lCost = UISingletonScreen<SaveMeScreen>.Instance.transform.FindInChildren("SaveMe Gems Cost").GetComponent<UILabel>();
            Assert.Equal("1", lCost.text);

            Send("SaveMeScreen", "SaveMeWithGems");
            Assert.Equal(2, Setting("Currency_Gems"));
            Assert.False(UISingletonScreen<SaveMeScreen>.Instance.IsScreenActive);
            Assert.True(StepUntil(() => GameController.Instance.state == GameController.State.Endless && Shown("HUDInternal"), 150));
            Assert.Equal(2, Field<int>(UISingletonScreen<SaveMeScreen>.Instance, "SaveMeCount"));

            Send("HUDEndlessPage", "ButtonPause");
            Send("PauseMenu", "PauseMenuRestartCallback");
            Send("Message", "OnTickPressed");
            Assert.True(StepUntil(() => GameController.Instance.state == GameController.State.Endless, 300));
            Step(30);
            Swipe(-1f);
            Assert.True(StepUntil(() => UISingletonScreen<SaveMeScreen>.Instance.IsScreenActive, 3000));
            Step(1);
            Assert.Equal("1", lCost.text);
            int lGems = Setting("Currency_Gems");
            Send("SaveMeScreen", "SaveMeWithGems");
            Assert.Equal(lGems - 1, Setting("Currency_Gems"));
        }

        // Short of more gems than any pack holds, the gems offer sells the biggest pack.
        [Fact]
        public void ShortOfMoreGemsThanAnyPackHoldsTheGemsOfferSellsTheBiggestPack()
        {
            Crash(0);
            Send("SaveMeGemsPopup", "ShowMenu", 60);
            Assert.True(Shown("SaveMeGemsInternal"));
            Assert.Equal("x50", UISingletonScreen<SaveMeGemsPopup>.Instance.quantity.text);
        }
    }
}
