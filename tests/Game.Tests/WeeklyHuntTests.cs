using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The weekly hunt, from the host's scene 1: the tokens picked up in a run count on the HUD up to the week's target,
    // are saved; at the target (and only then) the end of the run pays the week's prize once, and the week's tile of the hunt
    // page in the goals menu shows it done; the page's prizes button shows the scoop's outfit, which the hunt's grand prize owns.
    public class WeeklyHuntTests : HostGame
    {
        [Fact]
        public void TheWeeksTokensCountUpToItsTargetAndTheEndOfTheRunPaysItsPrize()
        {
            StartGame();
            int lWeek = WeeklyHuntManager.Instance.GetCurrentWeek();
            int lTarget = WeeklyHuntManager.Instance.GetTarget(lWeek);
            Assert.Equal("0 / " + lTarget, UI.Instance.GetLabel("ManagedLabel Tokens").text);
            Send("MainMenuScreen", "Callback_StartGame");
            Step(30);
            // Tokens picked up: what the token pickup's own code sends to the troll.
            for (int i = 0; i < lTarget - 1; i++)
            {
                Send("Miderel", "PickupCollect_Token");
            }
            // After one token fewer than the target, the count is still below it and no prize is
            // waiting.
            Assert.Equal((lTarget - 1) + " / " + lTarget, UI.Instance.GetLabel("ManagedLabel Tokens").text);
            Assert.False(WeeklyHuntManager.Instance.WaitingToAwardPrize);
            Send("Miderel", "PickupCollect_Token");
            // Two more tokens take the count one past the target, which the label and the saved
            // count must cap at the target.
            Send("Miderel", "PickupCollect_Token");
            Assert.Equal(lTarget + " / " + lTarget, UI.Instance.GetLabel("ManagedLabel Tokens").text);
            Assert.Equal(lTarget, Setting("HuntCount" + lWeek));
            Assert.True(WeeklyHuntManager.Instance.WaitingToAwardPrize);
            Swipe(-1f);

            // After the run the celebrity scoop's end screen pays the week's prize.
            Assert.True(StepUntil(() => UISingletonScreen<CelebrityScoopEndFlow>.Instance.IsScreenActive, 600));
            // Its popup once the hunt page's bars have filled.
            Assert.True(StepUntil(() => Field<GameObject>(UISingletonScreen<CelebrityScoopEndFlow>.Instance, "m_WeeklyPopup").activeSelf, 60));
            UILabel lQuantity = Field<UILabel>(UISingletonScreen<CelebrityScoopEndFlow>.Instance, "m_WeeklyPrizeLabel");
            Assert.Equal(("x" + WeeklyHuntManager.Instance.GetPrizeQuantity(lWeek), true), (lQuantity.text, lQuantity.gameObject.activeInHierarchy));
            // Weeks are numbered from 1, so week 1 pays coins, week 2 skateboards and week 3 gems;
            // any other week is outside this table.
            string lPrize = new[] { "Currency_Coins", "Boost_Skateboard", "Currency_Gems" }[lWeek - 1];
            int lBefore = Setting(lPrize);
            Send("CelebrityScoopEndFlow", "Collect");
            Assert.Equal(lBefore + WeeklyHuntManager.Instance.GetPrizeQuantity(lWeek), Setting(lPrize));
            // Its popup closed with the prize in it, a second collect pays nothing.
            Assert.False(lQuantity.gameObject.activeInHierarchy);
            Send("CelebrityScoopEndFlow", "Collect");
            // The balance is unchanged after a second collect, so the prize is paid only once.
            Assert.Equal(lBefore + WeeklyHuntManager.Instance.GetPrizeQuantity(lWeek), Setting(lPrize));
            Assert.False(WeeklyHuntManager.Instance.WaitingToAwardPrize);
            Send("CelebrityScoopEndFlow", "Next");
            Assert.True(UISingletonScreen<ScoreEndFlow>.Instance.IsScreenActive);
            Step(150);
            Send("ScoreEndFlow", "HomePressed");
            Step(30);

            Send("GoalsMenu", "ShowMenuWithTarget", "WeeklyHunt");
            Step(2);
            Assert.True(Shown("WeeklyHunt"));
            WeeklyHuntPage lPage = UI.Instance.GetPanel("WeeklyHunt").GetComponent<WeeklyHuntPage>();
            Assert.Equal(new[] { "Las Vegas Weekly Hunt", "Collect tokens to win the prize!", "You have won!" },
                new[] { lPage.m_TitleLabel.text, Field<UILabel>(lPage, "m_AvailableLabel").text, Field<UILabel>(lPage, "m_CompleteLabel").text });
            Transform lTile = UI.Instance.GetPanel("WeeklyHunt").transform.Find("TileGrid/Week_" + lWeek);
            Assert.Equal("x" + WeeklyHuntManager.Instance.GetPrizeQuantity(lWeek), lTile.Find("PrizeLabel").GetComponent<UILabel>().text);
            // The expected text comes from the localisation table, so the check holds in any
            // language.
            Assert.Equal(LocalisationManager.Instance.GetLocalisation("Complete"), lTile.Find("SecondaryProgressLabel").GetComponent<UILabel>().text);
            // The hunt runs on to its grand prize: the page shows no prize won, to collect or to see, but its line to win it and
            // the hunt's progress (the lines shown: to win it, it won, the progress text and bar).
            Assert.Equal((false, false), (Field<GameObject>(lPage, "m_OutfitWonCollect").activeInHierarchy, Field<GameObject>(lPage, "m_OutfitWonPrizes").activeInHierarchy));
            // This reads the lines again on every call, so the same check can be reused after the
            // second run.
            System.Func<(bool, bool, bool, bool)> lLines = () => (Field<UILabel>(lPage, "m_AvailableLabel").gameObject.activeInHierarchy,
                Field<UILabel>(lPage, "m_CompleteLabel").gameObject.activeInHierarchy, lPage.m_overallProgressText.gameObject.activeInHierarchy,
                lPage.m_overallProgressBar.gameObject.activeInHierarchy);
            // The week is done but the hunt is not, so the line to win the grand prize shows and
            // the "won" line does not.
            Assert.Equal((true, false, true, true), lLines());

            // Its prizes button shows Ronaldo in the scoop's outfit; closed, the troll is back.
            Send("WeeklyHunt", "OpenPrizes");
            Assert.True(Shown("ScoopUpsellInner"));
            Assert.Equal(((int)eAvatar.Ronaldo, "RonCharacter_Scoop_Torso"), (CharacterManager.Instance.CharacterIndex, CharacterManager.Instance.CurrentOutfit["Torso"]));
            Send("CelebrityScoopUpsellPopup", "HideMenu");
            // Closing the prizes popup brings back the troll, with its animation manager in place.
            Assert.Equal((int)eAvatar.Miderel, CharacterManager.Instance.CharacterIndex);
            Assert.NotNull(MiderelController.Instance.m_MiderelAnimationManager);

            // A second run's tokens reach the hunt's grand prize, and the run is left from the pause menu: the page shows the prize
            // won, to collect, and only its line for it won; its collect owns the scoop's pack and its outfit (no longer hidden on the wheel), and the page,
            // opened again, shows the outfit won.
            Send("GoalsMenu", "HideMenu");
            Send("MainMenuScreen", "Callback_StartGame");
            Step(30);
            // Each token counts toward the hunt until its overall target is reached.
            while (!WeeklyHuntManager.Instance.IsOverallComplete())
            {
                Send("Miderel", "PickupCollect_Token");
            }
            Send("HUDEndlessPage", "ButtonPause");
            Send("PauseMenu", "PauseMenuExitCallback");
            // Confirming the exit message leaves the run without going through the end screens.
            Send("Message", "OnTickPressed");
            Step(30);
            Send("GoalsMenu", "ShowMenuWithTarget", "WeeklyHunt");
            Step(2);
            Assert.True(Field<GameObject>(lPage, "m_OutfitWonCollect").activeInHierarchy);
            // With the grand prize won, only the "won" line shows; the progress text and bar are
            // hidden.
            Assert.Equal((false, true, false, false), lLines());
            Send("WeeklyHunt", "PurchaseProduct");
            Assert.False(CharacterManager.CheckHidden(StoreManager.Instance.FindItemName("Gear", "RonCharacter_Scoop")));
            Send("GoalsMenu", "HideMenu");
            Send("GoalsMenu", "ShowMenuWithTarget", "WeeklyHunt");
            Step(2);
            Assert.Equal((false, true), (Field<GameObject>(lPage, "m_OutfitWonCollect").activeInHierarchy, Field<GameObject>(lPage, "m_OutfitWonPrizes").activeInHierarchy));
        }

        // A token short of the week's target: the end of the run shows the hunt's bars, and no prize to collect.
        [Fact]
        public void ARunsTokenShortOfTheTargetPaysNoPrize()
        {
            StartGame();
            Send("MainMenuScreen", "Callback_StartGame");
            // The token once the tutorial's gate has set the run's counts back to 0.
            Assert.True(StepUntil(() => GameController.Instance.tutorialComplete, 300));
            Send("Miderel", "PickupCollect_Token");
            Swipe(-1f);
            Assert.True(StepUntil(() => UISingletonScreen<CelebrityScoopEndFlow>.Instance.IsScreenActive, 600));
            // The wait is as long as the one the first test gives the popup to open, so the
            // popup's absence is not just an early check.
            Step(60);
            Assert.False(Field<GameObject>(UISingletonScreen<CelebrityScoopEndFlow>.Instance, "m_WeeklyPopup").activeInHierarchy);
            // Its hunt page's tile of this week shows the run's token.
            int lWeek = WeeklyHuntManager.Instance.GetCurrentWeek();
            UILabel lProgress = UI.Instance.GetPanel("InnerScoopEndFlow").transform.Find("WeeklyHunt/TileGrid/Week_" + lWeek + "/PrimaryProgressLabel").GetComponent<UILabel>();
            Assert.Equal(("1 / " + WeeklyHuntManager.Instance.GetTarget(lWeek), true), (lProgress.text, lProgress.gameObject.activeInHierarchy));
            int lCoins = Setting("Currency_Coins");
            Send("CelebrityScoopEndFlow", "Collect");
            // With no popup open, Collect pays no coins.
            Assert.Equal(lCoins, Setting("Currency_Coins"));
        }
    }
}
