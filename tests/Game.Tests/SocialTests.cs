using System.Reflection;
using EvneDor.Bulletin.Core;
using EvneDor.Leaderboards.Ranked;
using EvneDor.Leaderboards.Standard;
using EvneDor.MiderelTrollRace2.FriendChase;
using EvneDor.MiderelTrollRace2.Gifting;
using EvneDor.MiderelTrollRace2.LeaderboardOverride;
using EvneDor.UserAccount.Common;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // From the host's scene 1: the social menu's top runs and friends pages, and gifting, with Facebook
    // never signed in and no server to answer.
    public class SocialTests : HostGame
    {
        // Signed out, each page of the social menu offers to connect. The server's answers, were it there, fill
        // each page's rows from its templates: the top runs with their rank's header, the friends, the gifts received.
        [Fact]
        public void SignedOutTheSocialPagesOfferToConnectAndTheServersAnswersFillTheirRows()
        {
            // A player past the tutorial, whose runs chase his friends.
            PlayerPrefs.SetInt("TutorialComplete", 1);
            StartGame();
            Send("SocialMenu", "ShowMenu");
            Step(1);
            Assert.True(Shown("InnerSocialMenu"));
            GameObject lTopRuns = GameObject.Find("InnerSocialMenu/TopRuns");
            // Signed out, the page's not-connected group is active.
            Assert.True(Field<GameObject>(lTopRuns.GetComponent<TopRunsPage>(), "m_NotConnected").activeSelf);
            // Called before the answer is handed over, as signing in would call it.
            Call(lTopRuns.GetComponent<TopRunsPage>(), "OnConnected");
            // One week holding one rank with Ann as its only entry. The first rank's header reads
            // Platinum.
            Call(lTopRuns.GetComponent<TopRunsPage>(), "_GenerateTopRunLeaderboardContent",
                new WeeklyRankedLeaderboardResponse { WeekNumber = 1, Ranks = new[] { new LeaderboardRank { Entries = new[] { Friend("Ann") } } } });
            Assert.Equal("Platinum", GameObject.Find("LBHeader_0/Title").GetComponent<UILabel>().text);
            Assert.Equal("Ann", GameObject.Find("TopRuns/FFGrid/LBEntry_0").GetComponent<LeaderboardTile>().m_PlayerName.text);
            // Every row drawn from the template is fully opaque.
            Assert.All(GameObject.Find("TopRuns/FFGrid").GetComponentsInChildren<LeaderboardTile>(), lTile => Assert.Equal(1f, lTile.m_BackgroundSprite.color.a));

            // The wheel turned to the friends page closes the top runs.
            Field<FFGridWrap>(UISingletonScreen<MultiChildMenu<SocialMenu>>.Instance, "m_WheelGrid").CenterOnChild("Friends");
            Step(30);
            FriendsPage lFriends = GameObject.Find("InnerSocialMenu/Friends").GetComponent<FriendsPage>();
            Assert.True(Field<GameObject>(lFriends, "m_NotConnected").activeSelf);
            Assert.False(Field<GameObject>(lFriends, "m_Connected").activeSelf);
            Assert.False(Field<GameObject>(lFriends, "m_LoadingIndicator").activeSelf);
            Assert.False(lTopRuns.activeInHierarchy);
            Call(lFriends, "_GenerateFriendsLeaderboardContent", new[] { Friend("Ann") }, new[] { new FriendRunCounter { User = Friend("Ann").User, Count = 60 } });
            RunCountLeaderboardTile lRow = GameObject.Find("Friends/FFGrid/LBEntry_0").GetComponent<RunCountLeaderboardTile>();
            Assert.Equal("Ann", lRow.m_PlayerName.text);
            // The badge id is "Collect_" plus the user's Identifier, which Friend sets to the
            // name.
            Assert.Equal("Collect_Ann", lRow.GetComponentInChildren<BadgeComponent>().BadgeIdentifier);

            // The gifts page: a gift that the server's bulletins bring shows as a row, badged.
            Field<FFGridWrap>(UISingletonScreen<MultiChildMenu<SocialMenu>>.Instance, "m_WheelGrid").CenterOnChild("Gifts");
            Step(30);
            Assert.True(Shown("Gifts"));
            BulletinManager.Instance.HandleBulletins(new Bulletin[] { new GiftBulletin { Identifier = "Gift", Sender = new BasicSocialUserInformation { DisplayName = "Bob" } } });
            GameObject lGift = GameObject.Find("Gifts/FFGrid/GiftEntry_0");
            // A gift row's badge id is the row's own name. The wheel's Gifts tile is badged as
            // well.
            Assert.Equal("GiftEntry_0", lGift.GetComponentInChildren<BadgeComponent>().BadgeIdentifier);
            Assert.True(lGift.GetComponentInChildren<BadgeComponent>().HasBadge());
            Assert.True(GameObject.Find("WheelGrid/Gifts").GetComponent<BadgeComponent>().HasBadge());
            Assert.Contains("Bob", Field<UILabel>(lGift.GetComponent<GiftListTile>(), "m_Label").text);

            // In a run, the server's friends to chase show the nearest under the HUD's anchor, his distance down to none once he is passed.
            Send("SocialMenu", "BackButton");
            Send("MainMenuScreen", "Callback_StartGame");
            Step(30);
            HUDEndlessPage lHud = UISingletonScreen<HUDEndlessPage>.Instance;
            // One friend 20 points ahead of the current score. The label starts at m_FriendScore
            // and must reach "0" within 300 frames as the run's score passes him.
            Call(lHud._friendChaser, "_OnGetFriendChaseStreamComplete", new GetFriendChaseStream((int)UI.Instance.m_Score)
                { fuzznetResponse = new GetFriendChaseStreamResponse { FriendChaseScores = new[] { new FriendChaseScore { Score = (int)UI.Instance.m_Score + 20 } } } });
            GameObject lChase = Field<GameObject>(lHud, "_friendChaseInstance");
            Assert.Same(lHud.m_FriendChaseAnchor.transform, lChase.transform.parent);
            Assert.True(lChase.activeInHierarchy);
            UILabel lDistance = Field<UILabel>(lChase.GetComponent<FriendChaserController>(), "m_Score");
            Assert.Equal(lHud.m_FriendScore.ToString(), lDistance.text);
            Assert.True(StepUntil(() => lDistance.text == "0", 300));
        }

        // Signed in, the gifts page lists its gifts with no spinner left turning. The gift box opens, and its gift; offline,
        // the list of friends to give it to waits on the server until cancelled, and the gift stays to be given; skip closes the
        // box. One picked up in a run opens at the run's end, before the score.
        [Fact]
        public void TheGiftBoxOpensAndOfflineItsFriendListShowsLoadingUntilCancelled()
        {
            StartGame();
            // Set after the start and before the gifts page opens, so the page opens signed in.
            FacebookLoginManager.Singleton.facebookConnectedAuthToken = "Token";
            Send("SocialMenu", "ShowMenuWithTarget", "Gifts");
            Step(30);
            Assert.True(Shown("Gifts"));
            // Find returns null for a missing or inactive object, so no loading indicator is left
            // showing.
            Assert.Null(GameObject.Find("Gifts/LoadingIndicator"));
            Send("SocialMenu", "BackButton");

            Send("GiftBoxPage", "ShowMenu");
            Assert.True(Shown("GiftBoxInternal"));
            Assert.True(MiderelController.Instance.m_CutsceneMysteryBox.transform.Find("GiftBox").gameObject.activeSelf);
            Send("GiftBoxPage", "OpenPressed");
            Step(60);
            GameObject lGive = Field<GameObject>(UISingletonScreen<GiftBoxPage>.Instance, "m_GiftButton");
            Assert.True(lGive.activeSelf);

            Send("GiftBoxPage", "GiftPressed");
            // Offline, the give screen's Loading stays up after 300 frames, because no list ever
            // arrives.
            Step(300);
            Assert.True(Shown("GiftBoxGive"));
            Assert.True(UISingletonScreen<GiftBoxGive>.Instance.Loading.activeSelf);
            // The server's list of friends, were it there, gives a row to each but the player.
            UISingletonScreen<GiftBoxGive>.Instance.GenerateFriendsContent(new[] { Friend("Me", true), Friend("Ann") });
            Assert.Null(GameObject.Find("GiftEntry_0"));
            Assert.Equal("Ann", GameObject.Find("GiftEntry_1").GetComponent<GiftFriendRow>().m_PlayerName.text);
            // Offline the gift is not sent: no word that it was, and the friends stay to give it to.
            UISingletonScreen<GiftBoxGive>.Instance.GiftTheGift(Friend("Ann"));
            Step(30);
            Assert.False(Shown("Message"));
            Assert.True(Shown("GiftBoxGive"));
            Send("GiftBoxGive", "CancelPressed");
            Assert.False(Shown("GiftBoxGive"));
            // The give button is still active after cancelling, so the gift is still there to be
            // given.
            Assert.True(lGive.activeSelf);

            Send("GiftBoxPage", "SkipPressed");
            Assert.False(Shown("GiftBoxInternal"));
            Assert.True(Shown("MainMenu"));

            // What the gift pickup's own code sends to the troll.
            Send("MainMenuScreen", "Callback_StartGame");
            Step(30);
            // Sent straight to the troll, as the pickup itself sends it.
            Send("Miderel", "PickupCollect_GiftDice");
            Swipe(-1f);
            Assert.True(StepUntil(() => Shown("GiftBoxInternal"), 900));
            Send("GiftBoxPage", "SkipPressed");
            // Skipping the box that opened at the run's end leads on to the score screen.
            Assert.True(UISingletonScreen<ScoreEndFlow>.Instance.IsScreenActive);
        }

        // A player on a leaderboard of the server's.
        private static LeaderboardEntry Friend(string pName, bool pMe = false)
        {
            // Identifier and DisplayName are the same, so name labels and badge ids both carry the
            // given name.
            return new LeaderboardEntry { User = new BasicSocialUserInformation { Identifier = pName, DisplayName = pName }, IsMe = pMe };
        }

        // A page's own method, as signing in or a request's callback with the server's answer calls it.
        private static void Call(object pPage, string pMethod, params object[] pArguments)
        {
            // Only non-public instance methods are found. A public name makes GetMethod return
            // null and the Invoke throw, and an overloaded name makes GetMethod throw. The single
            // Step lets the page's changes show before the asserts.
            pPage.GetType().GetMethod(pMethod, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(pPage, pArguments);
            Step(1);
        }

        // Two gift boxes from a run: the first opened and skipped takes one box, and the second still opens.
        [Fact]
        public void OfTwoGiftBoxesFromARunTheSecondStillOpensAfterTheFirstIsOpenedAndSkipped()
        {
            StartGame();
            Send("MainMenuScreen", "Callback_StartGame");
            Step(30);
            Send("Miderel", "PickupCollect_GiftDice");
            Send("Miderel", "PickupCollect_GiftDice");
            Swipe(-1f);
            Assert.True(StepUntil(() => Shown("GiftBoxInternal"), 900));
            Send("GiftBoxPage", "OpenPressed");
            Step(60);
            // Skipping the opened first box must bring the second box up, not the score screen.
            Send("GiftBoxPage", "SkipPressed");
            Assert.True(Shown("GiftBoxInternal"));
            Send("GiftBoxPage", "SkipPressed");
            Assert.True(UISingletonScreen<ScoreEndFlow>.Instance.IsScreenActive);
        }
    }
}
