using System;
using System.IO;
using Xunit;

namespace Game.Tests
{
    // Metrics, from the host's scene 1: the game's events reach the shipped metrics modules; the analytics module
    // sends those that have parameters and refuses the others.
    public class MetricsTests : HostGame
    {
        [Fact]
        public void ARunsStatsReachTheAnalyticsModuleAndAnEventWithoutParametersIsRefused()
        {
            // The metrics modules write to the console, which is restored in finally even if the
            // start fails.
            TextWriter lConsole = Console.Out;
            StringWriter lLog = new StringWriter();
            Console.SetOut(lLog);
            try
            {
                StartGame();
                Send("MainMenuScreen", "Callback_StartGame");
                Step(30);
                Swipe(-1f);
                StepUntil(() => UISingletonScreen<ScoreEndFlow>.Instance.IsScreenActive, 600);
                Step(30);
            }
            finally
            {
                Console.SetOut(lConsole);
            }
            Assert.Contains("Analytics event ShowMenu: PageName=MainMenu", lLog.ToString());
            // The trailing comma pins only the first parameter of the line.
            Assert.Contains("Analytics event Run_Stats: Run_Coins=6,", lLog.ToString());
            // An event with no non-null parameter is refused and logged, not sent.
            Assert.Contains("[Metrics][UnityAnalyticsModule] Unable to log event 'Run_Complete_Miderel', unity events must contain at least one non-null parameter.", lLog.ToString());
        }
    }
}
