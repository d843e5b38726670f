using System.Linq;
using Xunit;

namespace Game.Tests
{
    // From the host's scene 1: a mystery box, from the main menu's video button, bought in the shop or picked up in a
    // run, opens on the box screen (whose prizes button lists the scene's prizes), shows the prize drawn from them and pays it.
    public class MysteryBoxTests : HostGame
    {
        // Collects the box on the box screen: its prize's model shows, and the prize has been paid to the setting that it fills.
        private static void CollectAndCheckThePrizeIsPaid()
        {
            Assert.True(Shown("MysteryBoxInternal"));
            // These settings line up one to one with the prize ids below. The two arrays must stay
            // in the same order.
            string[] lSettings = { "Currency_Coins", "Currency_Gems", "Boost_Skateboard" };
            int[] lBefore = System.Array.ConvertAll(lSettings, Setting);
            Send("MysteryBoxRewardsPage", "MysteryBoxCollect");
            MysteryBoxPrizeDistribution.MysteryBoxPrize lPrize = Field<MysteryBoxPrizeDistribution.MysteryBoxPrize>(UISingletonScreen<MysteryBoxRewardsPage>.Instance, "mysteryBoxReward");
            // An id outside the three gives -1, and the lookup below throws, failing the test.
            int lPaid = System.Array.IndexOf(new[] { "MysteryBox_Coin", "MysteryBox_Gem", "MysteryBox_Board" }, lPrize.m_Id);
            Assert.True(lPrize.quantityAwarded > 0);
            Assert.Equal(lBefore[lPaid] + lPrize.quantityAwarded, Setting(lSettings[lPaid]));
            Assert.True(Field<UnityEngine.Transform>(UISingletonScreen<MysteryBoxRewardsPage>.Instance, "mysteryBoxPrize").gameObject.activeInHierarchy);
            // Forty frames for the continue button to appear.
            Step(40);
            Assert.True(Field<UnityEngine.GameObject>(UISingletonScreen<MysteryBoxRewardsPage>.Instance, "m_ContinueButton").activeSelf);
            Send("MysteryBoxRewardsPage", "MysteryBoxTapToContinue");
            Assert.False(Shown("MysteryBoxInternal"));
        }

        [Fact]
        public void ABoxFromTheVideoButtonTheShopOrARunOpensShowsItsPrizeAndPaysIt()
        {
            StartGame();
            Send("MainMenuScreen", "ShowVideoAd");
            // Its prizes button lists the scene's prizes of each rarity, then the box is back.
            Send("MysteryBoxRewardsPage", "OpenPrizePanel");
            // Labels come grid by grid, each grid's children in order.
            Assert.Equal(new[] { "100 Coins", "3 Boards", "3 Gems" },
                UISingletonScreen<MysteryBoxPrizePopup>.Instance.grids.SelectMany(lGrid => lGrid.GetComponentsInChildren<UILabel>()).Select(lLabel => lLabel.text));
            Send("MysteryBoxPrizePopup", "HideMenu");
            CollectAndCheckThePrizeIsPaid();
            Assert.True(Shown("MainMenu"));

            // Exactly 10 coins, so the purchase is shown to spend them all.
            User.Instance.SetSetting("Currency_Coins", 10);
            Send("CoinsContainer", "OnClick");
            Step(2);
            Send("Boosts_601", "BuyButtonPressed");
            Assert.Equal(0, Setting("Currency_Coins"));
            CollectAndCheckThePrizeIsPaid();
            Assert.True(Shown("Shop"));

            // One picked up in a run (what the box pickup's own code sends to the troll) opens at the run's end, before the score.
            Send("ShopPage", "HideMenu");
            Send("MainMenuScreen", "Callback_StartGame");
            Step(30);
            // The pickup's message is sent straight to the troll, as the pickup would send it.
            Send("Miderel", "PickupCollect_MysteryBox");
            Swipe(-1f);
            // Up to 900 frames (thirty seconds). Every thirtieth frame, a goals screen is moved
            // on.
            for (int i = 0; i < 900 && !Shown("MysteryBoxInternal"); i++)
            {
                // A run that completed a mission too passes the goals screen first, which opens the box once a tap moves it on.
                if (i % 30 == 29 && UISingletonScreen<GoalsEndScreen>.Instance.IsScreenActive)
                {
                    UISingletonScreen<GoalsEndScreen>.Instance.Next();
                }
                Step(1);
            }
            CollectAndCheckThePrizeIsPaid();
            // The box opens before the score screen, which shows once it is collected.
            Assert.True(UISingletonScreen<ScoreEndFlow>.Instance.IsScreenActive);
        }
    }
}
