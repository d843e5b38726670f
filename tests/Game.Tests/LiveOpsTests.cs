using System;
using System.Collections.Generic;
using System.Reflection;
using EvneDor.MiderelTrollRace2.DailyEventBulletins;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Jobs 10, 11, 12 and 15: the daily word, the weekly hunt, the daily events and the sales that run around the runs.
    public class LiveOpsTests : Player
    {
        private GameObject m_Managers;
        private User m_User;

        // The game scene's managers that these jobs read, the game at its main menu; GameController and
        // CharacterManager hold their state only (their own Start builds the track and the avatar).
        private void Scene(params string[] pPanels)
        {
            m_Managers = new GameObject("Managers");
            m_User = m_Managers.AddComponent<User>();
            m_Managers.AddComponent<MoonBug>();
            GameController lGame = m_Managers.AddComponent<GameController>();
            lGame.enabled = false;
            typeof(GameController).GetField("m_GameState", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(lGame, GameController.State.MainMenu);
            m_Managers.AddComponent<CharacterManager>().enabled = false;
            GameObject lRoot = new GameObject("UI Root");
            foreach (string lPanel in pPanels)
            {
                Child(lRoot, lPanel).AddComponent<UIPanel>();
            }
            Child(lRoot, "UI").AddComponent<UI>();
            m_Managers.AddComponent<BadgeManager>();
        }

        private static GameObject Child(GameObject pParent, string pName)
        {
            GameObject lChild = new GameObject(pName);
            lChild.transform.parent = pParent.transform;
            return lChild;
        }

        private static void Frames(int pCount)
        {
            for (int i = 0; i < pCount; i++)
            {
                PlayerLoop.Step(1f / 30f);
            }
        }

        [Fact]
        public void TheSavedDailyEventStartsAtTheMainMenuAndOpensTheEventJackpot()
        {
            Scene("DailyEvent");
            m_User.Purchase(490);
            m_User.SetSetting("AccountVersion", 1);
            long lNow = FuzzNetTime.DateTimeToEpoch(DateTime.UtcNow);
            DailyEventMysteryBoxBonus lSaved = new DailyEventMysteryBoxBonus { Identifier = "Jackpot day", StartTimestamp = lNow - 3600000, EndTimestamp = lNow + 3600000 };
            m_User.SetSetting("DailyEventManager Event", lSaved.Serialise());
            Child(UI.Instance.GetPanel("DailyEvent").gameObject, "Page").AddComponent<DailyEventPage>();
            DailyEventManager lEvents = m_Managers.AddComponent<DailyEventManager>();
            Frames(2);

            Assert.Equal(eDailyEventType.MysteryBoxBonus, lEvents.currentEvent.type);
            Assert.Equal("Jackpot day", lEvents.currentEvent.bulletin.Identifier);
            Assert.True(BadgeManager.Instance.HasMatchingPath(BadgeManager.Instance.AddPath("MainMenu", "DailyEvent", BadgeManager.EBadgeType.BasicBadge)));
            MysteryBoxPrizeDistribution.Rarities lJackpot = new MysteryBoxPrizeDistribution.Rarities { jackpotType = MysteryBoxPrizeDistribution.eJackPotType.DailyEventJackpot };
            MysteryBoxPrizeDistribution.Rarities lNormal = new MysteryBoxPrizeDistribution.Rarities { jackpotType = MysteryBoxPrizeDistribution.eJackPotType.NormalJackpot };
            Assert.False(lJackpot.ShouldBeIgnored());
            Assert.True(lNormal.ShouldBeIgnored());
        }
    }
}
