using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Job 28: badges on the menu buttons that lead to something new, and the popups that the message manager queues.
    public class BadgeAndMessageTests : Player
    {
        [Fact]
        public void ABadgeShowsOnTheMenuButtonUntilThePlayerTapsIt()
        {
            Transform lRoot = new GameObject("UI Root").transform;
            GameObject lPanel = new GameObject("MainMenu");
            lPanel.AddComponent<UIPanel>();
            lPanel.transform.parent = lRoot;
            GameObject lButton = new GameObject("DailyEvent");
            lButton.transform.parent = lPanel.transform;
            lButton.AddComponent<UISprite>();
            BadgeComponent lBadge = lButton.AddComponent<BadgeComponent>();
            GameObject lUI = new GameObject("UI");
            lUI.transform.parent = lRoot;
            lUI.AddComponent<UI>();
            BadgeManager lManager = new GameObject("BadgeManager").AddComponent<BadgeManager>();
            lManager.basicBadge = new GameObject("Badge");
            lManager.basicBadge.AddComponent<UISprite>();
            lManager.basicBadge.AddComponent<PropertyBinding>();
            PlayerLoop.Step(1f / 30f);

            // A daily event has begun, as DailyEventManager marks it, and the main menu shows.
            BadgeManager.BadgePath lPath = lManager.AddPath("MainMenu", "DailyEvent", BadgeManager.EBadgeType.BasicBadge);
            typeof(BadgeManager.BadgePath).GetMethod("FinalizePath", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(lPath, null);
            UI.Instance.DisplayPanel("MainMenu", true);
            PlayerLoop.Step(1f / 30f);
            Assert.True(lBadge.HasBadge());
            Assert.True(lBadge.IsActive);
            Assert.Equal(1, lBadge.BadgeCount);

            lButton.SendMessage("OnClick");
            PlayerLoop.Step(1f / 30f);
            Assert.False(lBadge.HasBadge());
            Assert.Equal(0, lBadge.BadgeCount);
        }

        private static T Screen<T>(Transform pRoot, string pPanel) where T : UIScreen
        {
            GameObject lScreen = new GameObject(typeof(T).Name);
            lScreen.transform.parent = pRoot;
            new GameObject(pPanel).AddComponent<UIPanel>().transform.parent = lScreen.transform;
            return lScreen.AddComponent<T>();
        }

        private static MessageManager.MessageTypePriority Type(string pName, string pPanel, bool pRemoveIfNotReady)
        {
            return new MessageManager.MessageTypePriority { typeName = pName, panelName = pPanel, removeIfNotReady = pRemoveIfNotReady, allowOnFirstBoot = true, displayBlackout = 24f, activeScreens = new List<string> { "Disclaimer" } };
        }

        [Fact]
        public void TheFirstReadyMessageInPriorityShowsOnItsScreenAndOneNotReadyIsDropped()
        {
            new GameObject("User").AddComponent<User>();
            GameObject lGame = new GameObject("GameController");
            lGame.AddComponent<MoonBug>();
            lGame.AddComponent<GameController>().enabled = false;
            new GameObject("Adverts").AddComponent<MiderelAdverts>();
            Transform lRoot = new GameObject("UI Root").transform;
            DisclaimerPopup lDisclaimer = Screen<DisclaimerPopup>(lRoot, "Disclaimer");
            Screen<InterstitialBuletinPanel>(lRoot, "MenuInterstitial");
            Screen<RateMeScreen>(lRoot, "RateThisApp");
            GameObject lUI = new GameObject("UI");
            lUI.transform.parent = lRoot;
            lUI.AddComponent<UI>();
            Screen<PurchaseTutorial>(lRoot, "PurchaseTutorial");
            MessageManager lMessages = new GameObject("MessageManager").AddComponent<MessageManager>();
            lMessages.m_MaxTriggersPerScreen = 1;
            lMessages.MessageTypes = new List<MessageManager.MessageTypePriority> { Type("Interstitial", "MenuInterstitial", true), Type("RateMe", "RateThisApp", false) };
            PlayerLoop.Step(1f / 30f);

            lMessages.CreateMessage("RateMe");
            InterstitialBuletinPanel.CreateMessage();
            PlayerLoop.Step(1f / 30f);
            Assert.Null(lMessages.GetActiveMessage());

            lDisclaimer.ShowMenu();
            PlayerLoop.Step(1f / 30f);
            Assert.Equal("RateMe", lMessages.GetActiveMessage().messageTypeName);
            long lShown;
            Assert.True(User.Instance.GetSetting("MM_RateMe", out lShown));
            Assert.False(User.Instance.GetSetting("MM_Interstitial", out lShown));

            // The popup closes, and the manager is free for the next message.
            UI.Instance.DisplayPanel("RateThisApp", false);
            PlayerLoop.Step(1f / 30f);
            Assert.Null(lMessages.GetActiveMessage());
        }
    }
}
