using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Jobs 21 and 27 from the host's scene 1: the settings screen opened from the main menu, its language list and the
    // reward code reached from it.
    public class SettingsMenuTests : HostGame
    {
        [Fact]
        public void TheLanguageButtonOpensTheLanguageList()
        {
            StartGame();
            Send("MainMenuScreen", "ShowSettingsScreen");
            Assert.True(UISingletonScreen<SettingsScreen>.Instance.IsScreenActive);

            Send("SettingsScreen", "SettingsLanguageCallback");
            Assert.IsType<LanguagePopup>(UIScreen.TopScreen);
            Assert.True(Shown("Language"));
        }

        [Fact]
        public void ATypedRewardCodeWaitsOnTheServerUntilCancelledAndIsNotKept()
        {
            StartGame();
            Send("MainMenuScreen", "ShowSettingsScreen");
            Send("SettingsScreen", "ButtonOpenRedeemCode");
            Assert.True(Shown("RedeemCodeEntry"));

            // The field keeps letters and digits, upper-cased, and shows them in groups of four.
            Type("p_Input", "abcd-1234-efgh");
            Assert.Equal("ABCD-1234-EFGH", GameObject.Find("p_Label").GetComponent<UILabel>().text);
            Send("p_Button", "OnClick");
            Step(30);
            Assert.True(Shown("Wait"));

            Send("WaitCancel", "OnClick");
            Assert.False(Shown("Wait"));
            Assert.False(Field<bool>(UI.Instance, "m_Waiting"));
            Assert.False(User.Instance.GetSetting("RedeemCodes", out string lCodes));
            Assert.IsType<RedeemCodePanel>(UIScreen.TopScreen);
        }
    }
}
