using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Job 24, from the host's scene 1: local notifications, made when the game goes to the background and cleared when it
    // comes back.
    public class LocalNotificationTests : HostGame
    {
        private const string kKey = "com.brivaro.localnotifications.notifications";

        [Fact]
        public void TheNotificationsLeftPendingAreClearedAtStartAndOnResume()
        {
            string lPending = MiniJSON.Json.Serialize(new List<object> { "{\"id\": 3, \"minutes\": 60, \"body\": \"Come back!\", \"title\": \"Miderel\", \"sound\": \"push_notification.mp3\"}" });
            PlayerPrefs.SetString(kKey, lPending);
            StartGame();
            Assert.Equal("[]", PlayerPrefs.GetString(kKey));

            // The player leaves the game, a notification stays pending, and the player comes back.
            Send("GameController", "OnApplicationPause", true);
            PlayerPrefs.SetString(kKey, lPending);
            Send("GameController", "OnApplicationPause", false);
            Assert.Equal("[]", PlayerPrefs.GetString(kKey));
        }
    }
}
