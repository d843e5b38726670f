using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Jobs 18, 19 and 20 from the host's scene 1: the social menu's top runs and friends pages, and gifting, with Facebook
    // never signed in and no server to answer.
    public class SocialTests : HostGame
    {
        // Jobs 18 and 19: signed out, each page of the social menu offers to connect.
        [Fact]
        public void SignedOutTheTopRunsAndFriendsPagesOfferToConnect()
        {
            StartGame();
            Send("SocialMenu", "ShowMenu");
            Step(1);
            Assert.True(Shown("InnerSocialMenu"));
            GameObject lTopRuns = GameObject.Find("InnerSocialMenu/TopRuns");
            Assert.True(Field<GameObject>(lTopRuns.GetComponent<TopRunsPage>(), "m_NotConnected").activeSelf);

            // The wheel turned to the friends page closes the top runs.
            Field<FFGridWrap>(UISingletonScreen<MultiChildMenu<SocialMenu>>.Instance, "m_WheelGrid").CenterOnChild("Friends");
            Step(30);
            FriendsPage lFriends = GameObject.Find("InnerSocialMenu/Friends").GetComponent<FriendsPage>();
            Assert.True(Field<GameObject>(lFriends, "m_NotConnected").activeSelf);
            Assert.False(Field<GameObject>(lFriends, "m_Connected").activeSelf);
            Assert.False(Field<GameObject>(lFriends, "m_LoadingIndicator").activeSelf);
            Assert.False(lTopRuns.activeInHierarchy);
        }

        // Job 20: the gift box opens, and its gift; offline, the list of friends to give it to waits on the server until cancelled,
        // and the gift stays to be given; skip closes the box.
        [Fact]
        public void TheGiftBoxOpensAndOfflineItsFriendListShowsLoadingUntilCancelled()
        {
            StartGame();
            Send("GiftBoxPage", "ShowMenu");
            Assert.True(Shown("GiftBoxInternal"));
            Assert.True(MiderelController.Instance.m_CutsceneMysteryBox.transform.Find("GiftBox").gameObject.activeSelf);
            Send("GiftBoxPage", "OpenPressed");
            Step(60);
            GameObject lGive = Field<GameObject>(UISingletonScreen<GiftBoxPage>.Instance, "m_GiftButton");
            Assert.True(lGive.activeSelf);

            Send("GiftBoxPage", "GiftPressed");
            Step(300);
            Assert.True(Shown("GiftBoxGive"));
            Assert.True(UISingletonScreen<GiftBoxGive>.Instance.Loading.activeSelf);
            Send("GiftBoxGive", "CancelPressed");
            Assert.False(Shown("GiftBoxGive"));
            Assert.True(lGive.activeSelf);

            Send("GiftBoxPage", "SkipPressed");
            Assert.False(Shown("GiftBoxInternal"));
            Assert.True(Shown("MainMenu"));
        }
    }
}
