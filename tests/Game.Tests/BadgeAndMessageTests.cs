using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Job 28: the popups that the message manager queues.
    public class BadgeAndMessageTests : Player
    {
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
