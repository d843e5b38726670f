using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // From the host's scene 1: the settings screen opened from the main menu, its rows, its language list,
    // the reward code reached from it, and the days played that Google Play would hear of.
    public class SettingsMenuTests : HostGame
    {
        // A row of the settings screen's table.
        private static SettingsPanel Row(int pIndex)
        {
            return SettingsScreen.Instance.m_table.transform.GetChild(pIndex).GetComponent<SettingsPanel>();
        }

        [Fact]
        public void TheSettingsTurnTheSoundOffAndBackOnAndRestoreNoPurchase()
        {
            StartGame();
            Assert.Equal(1, PlayerPrefs.GetInt(PrivacyMessage.PRIVACY_KEY));
            Send("MainMenuScreen", "ShowSettingsScreen");
            Step(2);
            Assert.Equal(SettingsScreen.Instance.AllSettings.Length, SettingsScreen.Instance.m_table.transform.childCount);
            Assert.Equal("Settings", UI.Instance.GetPanel("Settings").transform.Find("Title").GetComponent<UILabel>().text);
            Assert.Equal(LocalisationManager.Instance.GetLocalisation("TurnOff"), Row(0).buttonText.text);
            // The rows after the two toggles are buttons, each with its label.
            Assert.All(Enumerable.Range(2, 5), i => Assert.DoesNotContain("MISSING TEXT", Row(i).buttonText.text));

            Row(0).toggle.SendMessage("OnClick");
            Step(1);
            Assert.False(AudioController.Instance.sfxEnabled);
            Assert.True(User.Instance.GetSetting("Sound", out bool lSound) && !lSound);
            Assert.Equal(LocalisationManager.Instance.GetLocalisation("TurnOn"), Row(0).buttonText.text);
            Row(0).toggle.SendMessage("OnClick");
            Assert.True(User.Instance.GetSetting("Sound", out lSound) && lSound);

            // Billing answers that nothing was restored.
            Row(5).button.SendMessage("OnClick");
            Assert.False(Shown("Wait"));
            Assert.True(Shown("Message"));
            Assert.Equal(LocalisationManager.Instance.GetLocalisation("Restore_Failed"), GameObject.Find("ManagedLabel MessageMessage").GetComponent<UILabel>().text);
        }

        [Fact]
        public void ALanguageChosenInTheListIsReadAtTheNextStart()
        {
            StartGame();
            Send("MainMenuScreen", "ShowSettingsScreen");
            Send("SettingsScreen", "SettingsLanguageCallback");
            Assert.IsType<LanguagePopup>(UIScreen.TopScreen);
            Assert.True(Shown("Language"));
            Step(1);

            // One row per language, the first listed last; French is the third.
            Transform lTable = ((LanguagePopup)UIScreen.TopScreen).m_table.transform;
            Assert.Equal(20, lTable.childCount);
            Assert.Equal(LocalisationManager.Instance.GetLocalisation("Language_fr"), lTable.GetChild(17).GetComponent<UILabel>().text);
            lTable.GetChild(17).SendMessage("OnClick");
            Assert.True(Shown("Message"));
            Assert.Equal("fr", PlayerPrefs.GetString("GameLanguage"));

            NextStart();
            Assert.Equal("fr", LocalisationManager.Instance.GetLocalisationAs2CharCode());
            Send("MainMenuScreen", "ShowSettingsScreen");
            Step(2);
            Assert.Equal("Paramètres", UI.Instance.GetPanel("Settings").transform.Find("Title").GetComponent<UILabel>().text);
        }

        // The days played in a row are counted at start; never signed in, an achievement is not reported.
        [Fact]
        public void DaysInARowAreCountedAndSavedAndNeverSignedInAnAchievementFails()
        {
            StartGame();
            DateTime lYesterday = DateTime.Now.AddDays(-1);
            User.Instance.SetSetting("Last_Login_Day", lYesterday.Day);
            User.Instance.SetSetting("Last_Login_Month", lYesterday.Month);
            User.Instance.SetSetting("Last_Login_Year", lYesterday.Year);
            User.Instance.SetSetting("Days_In_Row", 2);
            User.Instance.SetSetting("Days_In_Row_Max", 2);

            NextStart();
            Assert.True(StepUntil(() => Setting("Days_In_Row") == 3, 400));
            Assert.Equal(new[] { 3, DateTime.Now.Day }, new[] { Setting("Days_In_Row_Max"), Setting("Last_Login_Day") });

            StringWriter lLog = new StringWriter();
            TextWriter lConsole = Console.Out;
            Console.SetOut(lLog);
            FFAchievementManager.Instance.CompleteChallenge("SocialButterfly");
            Console.SetOut(lConsole);
            Assert.Contains("AchievementManager: not logged in", lLog.ToString());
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
