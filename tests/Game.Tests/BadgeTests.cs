using System;
using EvneDor;
using EvneDor.MiderelTrollRace2.DailyEventBulletins;
using Xunit;

namespace Game.Tests
{
    // From the host's scene 1: a badge on the main menu's button that leads to something new, until it is tapped.
    public class BadgeTests : HostGame
    {
        [Fact]
        public void ABadgeShowsOnTheMenuButtonUntilThePlayerTapsIt()
        {
            // A daily event that the last session saved and the player has not seen; events run once Miderel is bought.
            StartGame();
            User.Instance.Purchase(490);
            // Epoch time in milliseconds, so 3600000 is one hour: the event runs from an hour ago
            // to an hour ahead.
            long lNow = FuzzNetTime.DateTimeToEpoch(DateTime.UtcNow);
            User.Instance.SetSetting("DailyEventManager Event", new DailyEventMysteryBoxBonus { Identifier = "Jackpot day", StartTimestamp = lNow - 3600000, EndTimestamp = lNow + 3600000 }.Serialise());
            // The restart reads the event as the last session's save.
            NextStart();

            BadgeComponent lBadge = UI.Instance.GetPanel("MainMenu").transform.Find("DailyEvent").GetComponent<BadgeComponent>();
            Assert.True(lBadge.HasBadge());
            Assert.True(lBadge.IsActive);
            Assert.Equal(1, lBadge.BadgeCount);
            // The badge's label shows the count as text.
            Assert.Equal("1", lBadge.transform.Find("basicBadge(Clone)/Count").GetComponent<UILabel>().text);

            Send("DailyEvent", "OnClick");
            // Tapping the button clears the badge and its count.
            Assert.False(lBadge.HasBadge());
            Assert.Equal(0, lBadge.BadgeCount);
        }
    }
}
