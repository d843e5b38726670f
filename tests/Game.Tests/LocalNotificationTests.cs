using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Job 24: local notifications, made when the game goes to the background and cleared when it comes back.
    public class LocalNotificationTests : Player
    {
        private const string Key = "com.brivaro.localnotifications.notifications";

        [Fact]
        public void TheNotificationsLeftPendingAreClearedAtStartAndOnResume()
        {
            string lPending = MiniJSON.Json.Serialize(new List<object> { "{\"id\": 3, \"minutes\": 60, \"body\": \"Come back!\", \"title\": \"Miderel\", \"sound\": \"push_notification.mp3\"}" });
            PlayerPrefs.SetString(Key, lPending);
            new GameObject("User").AddComponent<User>();
            new GameObject("FuzzNet").AddComponent<FuzzNetWWWSpool>();
            GameObject lGame = new GameObject("GameController");
            lGame.AddComponent<MoonBug>();
            lGame.AddComponent<GameController>().enabled = false;
            GameController.Instance.selnoRelter = new EvneDor.AuthenticatedFuzzNetter(new List<string>());
            new GameObject("PerformanceDetector").AddComponent<PerformanceDetector>();
            new GameObject("Adverts").AddComponent<MiderelAdverts>();
            GameObject lUI = new GameObject("UI");
            lUI.transform.parent = new GameObject("UI Root").transform;
            lUI.AddComponent<UI>();
            new GameObject("LocalNotifications").AddComponent<LocalNotificationsMgr>();
            for (int i = 0; i < 3; i++)
            {
                PlayerLoop.Step(1f / 30f);
            }
            Assert.Equal("[]", PlayerPrefs.GetString(Key));

            // The player leaves the game, a notification stays pending, and the player comes back.
            lGame.SendMessage("OnApplicationPause", true);
            PlayerPrefs.SetString(Key, lPending);
            lGame.SendMessage("OnApplicationPause", false);
            Assert.Equal("[]", PlayerPrefs.GetString(Key));
        }
    }
}
