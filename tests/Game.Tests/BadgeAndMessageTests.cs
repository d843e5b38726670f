using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Job 28: badges on the menu buttons that lead to something new.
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
    }
}
