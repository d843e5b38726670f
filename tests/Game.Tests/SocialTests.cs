using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Jobs 18, 19 and 20: the top runs, friends and gifting screens, with Facebook never signed in and no server to answer.
    public class SocialTests : UIStage
    {
        private static FuzzNetWWWSpool Offline()
        {
            new GameObject("FacebookLoginManager").AddComponent<FacebookLoginManager>();
            return FuzzNetWWWSpool.Singleton;
        }

        // The page is switched on as its tab of the social menu shows it.
        private T Page<T>() where T : Component
        {
            GameObject lPage = Child(m_Root, typeof(T).Name);
            lPage.SetActive(false);
            T lComponent = Built<T>(lPage);
            lPage.SetActive(true);
            return lComponent;
        }

        // Jobs 18 and 19: signed out, the top runs and friends pages offer to connect, and ask the server nothing.
        [Fact]
        public void SignedOutTheTopRunsAndFriendsPagesOfferToConnect()
        {
            Stage("FacebookUpsell");
            FuzzNetWWWSpool lSpool = Offline();
            int lQueued = lSpool.Count;
            new GameObject("FFAchievementManager").AddComponent<FFAchievementManager>();

            foreach (SocialPageBase lPage in new SocialPageBase[] { Page<TopRunsPage>(), Page<FriendsPage>() })
            {
                Assert.True(Field<GameObject>(lPage, "m_NotConnected").activeSelf);
                Assert.False(Field<GameObject>(lPage, "m_Connected").activeSelf);
                Assert.False(Field<GameObject>(lPage, "m_LoadingIndicator").activeSelf);
            }
            Assert.Equal(lQueued, lSpool.Count);
            Assert.False(FacebookLoginManager.Singleton.IsLoggedIn());
            Assert.True(Screen<FacebookUpsellPopup>("FacebookUpsell").ReadyToDisplayMessage());
        }

        // Job 20: the friends to give a gift to are asked for; offline the list shows loading, and cancel sends nothing.
        [Fact]
        public void OfflineTheGiftListShowsLoadingAndCancelSendsNothing()
        {
            Stage("GiftBoxGiveScreen/GiftBoxGive");
            FuzzNetWWWSpool lSpool = Offline();
            int lQueued = lSpool.Count;
            GiftBoxGive lGive = m_Root.transform.Find("GiftBoxGiveScreen").gameObject.AddComponent<GiftBoxGive>();
            lGive.Loading = Child(lGive.gameObject, "Loading");
            bool? lSent = null;
            lGive.SetGiftingCallback(pSent => lSent = pSent);

            lGive.Display(new MysteryBoxPrizeDistribution.MysteryBoxPrize());
            Assert.True(lGive.IsScreenActive);
            Assert.True(lGive.Loading.activeSelf);
            Assert.Equal(lQueued + 1, lSpool.Count);

            lGive.CancelPressed();
            Assert.False(lGive.IsScreenActive);
            Assert.False(UI.Instance.GetPanel("GiftBoxGive").gameObject.activeSelf);
            Assert.False(lSent);
        }
    }
}
