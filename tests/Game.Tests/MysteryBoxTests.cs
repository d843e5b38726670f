using Xunit;

namespace Game.Tests
{
    // Job 16 from the host's scene 1: a mystery box, from the main menu's video button or bought in the shop, opens on the box
    // screen, shows the prize drawn from the scene's prizes and pays it.
    public class MysteryBoxTests : HostGame
    {
        // Collects the box on the box screen: its prize's model shows, and the prize has been paid to the setting that it fills.
        private static void CollectAndCheckThePrizeIsPaid()
        {
            Assert.True(Shown("MysteryBoxInternal"));
            string[] lSettings = { "Currency_Coins", "Currency_Gems", "Boost_Skateboard" };
            int[] lBefore = System.Array.ConvertAll(lSettings, Setting);
            Send("MysteryBoxRewardsPage", "MysteryBoxCollect");
            MysteryBoxPrizeDistribution.MysteryBoxPrize lPrize = Field<MysteryBoxPrizeDistribution.MysteryBoxPrize>(UISingletonScreen<MysteryBoxRewardsPage>.Instance, "mysteryBoxReward");
            int lPaid = System.Array.IndexOf(new[] { "MysteryBox_Coin", "MysteryBox_Gem", "MysteryBox_Board" }, lPrize.m_Id);
            Assert.True(lPrize.quantityAwarded > 0);
            Assert.Equal(lBefore[lPaid] + lPrize.quantityAwarded, Setting(lSettings[lPaid]));
            Assert.True(Field<UnityEngine.Transform>(UISingletonScreen<MysteryBoxRewardsPage>.Instance, "mysteryBoxPrize").gameObject.activeInHierarchy);
            Step(40);
            Assert.True(Field<UnityEngine.GameObject>(UISingletonScreen<MysteryBoxRewardsPage>.Instance, "m_ContinueButton").activeSelf);
            Send("MysteryBoxRewardsPage", "MysteryBoxTapToContinue");
            Assert.False(Shown("MysteryBoxInternal"));
        }

        [Fact]
        public void ABoxFromTheVideoButtonOrTheShopOpensShowsItsPrizeAndPaysIt()
        {
            StartGame();
            Send("MainMenuScreen", "ShowVideoAd");
            CollectAndCheckThePrizeIsPaid();
            Assert.True(Shown("MainMenu"));

            User.Instance.SetSetting("Currency_Coins", 10);
            Send("CoinsContainer", "OnClick");
            Step(2);
            Send("Boosts_601", "BuyButtonPressed");
            Assert.Equal(0, Setting("Currency_Coins"));
            CollectAndCheckThePrizeIsPaid();
            Assert.True(Shown("Shop"));
        }
    }
}
