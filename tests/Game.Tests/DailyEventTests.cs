using System;
using EvneDor.MiderelTrollRace2.DailyEventBulletins;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The daily events, from the host's scene 1, for a player who has won the bonus character (events start only then):
    // offline, the event is the one saved; it starts at the main menu, whose daily event button opens its page in the goals
    // menu; the page closed, the event is marked seen.
    public class DailyEventTests : HostGame
    {
        [Fact]
        public void TheSavedEventStartsAndItsPageOpensFromTheGoalsMenu()
        {
            long lNow = FuzzNetTime.DateTimeToEpoch(DateTime.UtcNow);
            PlayerPrefs.SetInt("AccountVersion", 1);
            PlayerPrefs.SetString("OwnedItems", "{\"Items\":[490]}");
            // 3600000 ms is one hour, so the saved event runs from an hour ago to an hour ahead.
            PlayerPrefs.SetString("DailyEventManager Event", new DailyEventMysteryBoxBonus { Identifier = "Jackpot day", StartTimestamp = lNow - 3600000, EndTimestamp = lNow + 3600000 }.Serialise());
            // These prefs are set before the start, so the game loads them as the last session's
            // save.
            StartGame();
            Assert.Equal(eDailyEventType.MysteryBoxBonus, DailyEventManager.Instance.currentEvent.type);

            Send("DailyEvent", "OnClick");
            // Two steps let the goals menu open on the event's page.
            Step(2);
            Assert.True(Shown("DailyEvent"));
            DailyEventPage lPage = UI.Instance.GetPanel("DailyEvent").GetComponent<DailyEventPage>();
            Assert.True(lPage.eventGroup.activeSelf);
            // StartsWith, since the title may carry more text after the localised string.
            Assert.StartsWith(LocalisationManager.Instance.GetLocalisation("DailyEvent_Jackpot_Title"), lPage.titleText.text);
            Assert.True(lPage.layoutRootMultiSprite.gameObject.activeSelf);
            Assert.Equal("Icon_coins_vault", lPage.layoutRootMultiSprite.layoutSprites[0].spriteName);

            Send("GoalsMenu", "HideMenu");
            Assert.True(UISingletonScreen<MainMenuScreen>.Instance.IsScreenActive);
            User.Instance.GetSetting("DailyEventManager Seen", out string lSeen);
            // The seen setting holds the event's identifier.
            Assert.Equal("Jackpot day", lSeen);
        }
    }
}
