using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Last week's top run, from the host's scene 1: the top runs page's "see results" opens it with last week's score
    // and medal; each tap moves it on: the score counts up, the troll shows the medal, and the screen closes.
    public class TopRunTests : HostGame
    {
        [Fact]
        public void LastWeeksTopRunCountsUpToItsMedalTapByTap()
        {
            StartGame();
            TopRunResults lTopRun = UISingletonScreen<TopRunResults>.Instance;
            // Showing the results saves week 12 as TopRunWeek.
            lTopRun.ShowMenu(1500, 12, "Gold");
            Step(2);
            Assert.Equal(12, Setting("TopRunWeek"));
            Assert.True(Field<GameObject>(lTopRun, "m_IntroGroup").activeSelf);

            // Two taps and 60 frames bring the score up to 1500 and the medal out.
            Send("TopRunResults", "OnPressed");
            Send("TopRunResults", "OnPressed");
            Step(60);
            Assert.Equal("1500", Field<UILabel>(Field<BlurCounter>(lTopRun, "m_ScoreLabel"), "m_PrimaryLabel").text);
            Assert.True(Field<GameObject>(lTopRun, "m_MedalBurst").activeSelf);
            Transform lStage = MiderelController.Instance.m_CutsceneMysteryBox.transform;
            // The medal's instance is the newest child of the cutscene stage.
            Assert.Equal("Gold(Clone)", lStage.GetChild(lStage.childCount - 1).name);
            // The main camera is off while the results show, and the third tap turns it back on.
            Assert.False(UI.Instance.m_MainCameraGO.activeSelf);

            Send("TopRunResults", "OnPressed");
            Assert.False(lTopRun.IsScreenActive);
            Assert.True(UI.Instance.m_MainCameraGO.activeSelf);
        }
    }
}
