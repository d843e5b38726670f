using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // From the host's scene 1: leaving the game schedules the daily word's notifications, once the bonus character is
    // won and the word runs to eight in the morning; coming back clears the pending list and leaves them scheduled.
    public class LocalNotificationTests : HostGame
    {
        private static string Logged(Action pAct)
        {
            // Console.Out is restored in finally even when pAct throws, so a failure leaves no
            // later output going into this writer.
            TextWriter lConsole = Console.Out;
            StringWriter lLog = new StringWriter();
            Console.SetOut(lLog);
            try
            {
                pAct();
            }
            finally
            {
                Console.SetOut(lConsole);
            }
            return lLog.ToString();
        }

        [Fact]
        public void LeavingTheGameSchedulesAWeekOfDailyWordNotificationsOnceTheBonusCharacterIsWon()
        {
            // The bonus character's word runs to midnight: nothing is scheduled.
            StartGame();
            // Leaving before the purchase schedules nothing.
            Assert.DoesNotContain("Notification scheduled", Logged(() => Send("GameController", "OnApplicationPause", true)));
            Send("GameController", "OnApplicationPause", false);
            User.Instance.Purchase(490);
            // The purchase takes effect in a fresh start read from the saved file alone.
            NextStart();

            // Each leaving replaces the week's notifications, at the word's end and the six days after.
            string lLeft = Logged(() =>
            {
                Send("GameController", "OnApplicationPause", true);
                Send("GameController", "OnApplicationPause", false);
                Send("GameController", "OnApplicationPause", true);
            });
            // Only the lines after the last cancelling count, since each leaving cancels the week
            // before scheduling it again.
            string[] lScheduled = lLeft.Substring(lLeft.LastIndexOf("Notifications cancelled")).Split('\n').Where(lLine => lLine.StartsWith("Notification scheduled")).ToArray();
            // There are seven lines, at WordExpiryTime plus 0 to 6 days, to the minute. An expiry
            // at 08:00 gives 08:00 on seven days in a row.
            Assert.Equal(Enumerable.Range(0, 7).Select(i => "Notification scheduled on daily for " + LetterPickupManager.Instance.WordExpiryTime.AddDays(i).ToString("yyyy-MM-dd HH:mm")
                + ": New Daily Challenge Available!"), lScheduled.Select(lLine => lLine.TrimEnd()));
            Assert.Equal(8, LetterPickupManager.Instance.WordExpiryTime.Hour);

            // Coming back clears the pending list, and the week's notifications stay.
            string lBack = Logged(() => Send("GameController", "OnApplicationPause", false));
            // Coming back clears the pending list but cancels no scheduled notification.
            Assert.Contains("[LocalNotifications] Clearing all notifications", lBack);
            Assert.DoesNotContain("Notifications cancelled", lBack);
            // The pending list is left as an empty JSON array.
            Assert.Equal("[]", PlayerPrefs.GetString("com.brivaro.localnotifications.notifications"));
        }
    }
}
