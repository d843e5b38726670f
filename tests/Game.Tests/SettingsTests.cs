using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Jobs 21, 25 and 27: the settings screen, and the language, Google Play sign-in and reward code reached from it.
    public class SettingsTests : Player
    {
        private readonly Transform m_Root;
        private SettingsScreen m_Settings;
        private LanguagePopup m_Languages;
        private RedeemCodePanel m_Redeem;
        private UILabel m_MessageTitle, m_MessageText, m_Title;

        // The menu part of the game scene: the managers, the screens that the settings reach, and one row per setting.
        public SettingsTests()
        {
            m_Root = new GameObject("UI Root").transform;
            Add<User>(null);
            LocalisationManager lLocalisation = Add<LocalisationManager>(null);
            GameObject lGame = new GameObject("GameController");
            lGame.AddComponent<MoonBug>();
            lGame.AddComponent<GameController>().enabled = false;
            Add<FFAchievementManager>(null);

            m_Settings = Screen<SettingsScreen>("Settings");
            m_Settings.m_table = Add<UITable>(m_Settings.transform);
            m_Settings.m_table.gameObject.AddComponent<FFGrid>();
            m_Settings.m_settingPrefab = SettingRow();
            m_Title = Add<UILabel>(m_Settings.transform.GetChild(0), "Title");
            m_Title.gameObject.AddComponent<UILocalisation>().m_Id = "Settings";
            m_Settings.AllSettings = new[] { Setting("Language", "SettingsLanguageCallback"), Setting("ButtonIcon_GooglePlayBadge", "SettingsStatsCallback"), Setting("Redeem", "ButtonOpenRedeemCode"), Setting("RestorePurchases", "SettingsRestoreCallback") };

            m_Languages = Screen<LanguagePopup>("Language");
            m_Languages.m_table = Add<UITable>(m_Languages.transform);
            m_Languages.m_table.gameObject.AddComponent<FFGrid>();
            m_Languages.m_languageRowPrefab = new GameObject("LanguageRow");
            Add<UILabel>(m_Languages.m_languageRowPrefab.transform);
            Add<UIButton>(m_Languages.m_languageRowPrefab.transform);

            Message lMessage = Screen<Message>("Message");
            lMessage.m_SimpleGroup = new GameObject("Simple");
            lMessage.m_YesNoGroup = new GameObject("YesNo");
            lMessage.m_FacebookOrCancelGroup = new GameObject("Facebook");
            lMessage.m_MessageIcon = Add<UISprite>(lMessage.transform);
            m_MessageTitle = Add<UILabel>(lMessage.transform, "ManagedLabel MessageTitle");
            m_MessageText = Add<UILabel>(lMessage.transform, "ManagedLabel MessageMessage");

            m_Redeem = Screen<RedeemCodePanel>("RedeemCodeEntry");
            Set(m_Redeem, "p_Input", Add<UIInput>(m_Redeem.transform));
            Set(m_Redeem, "p_Label", Add<UILabel>(m_Redeem.transform));
            Set(m_Redeem, "p_Button", Add<UIButton>(m_Redeem.transform));
            Add<UIPanel>(m_Root, "Wait");
            Add<UI>(m_Root);
            lLocalisation.Init();
            PlayerLoop.Step(1f / 30f);
        }

        private static T Add<T>(Transform pParent, string pName = null) where T : Component
        {
            GameObject lObject = new GameObject(pName ?? typeof(T).Name);
            lObject.transform.parent = pParent;
            return lObject.AddComponent<T>();
        }

        private T Screen<T>(string pPanel) where T : UIScreen
        {
            T lScreen = Add<T>(m_Root);
            Add<UIPanel>(lScreen.transform, pPanel);
            return lScreen;
        }

        private static void Set(object pTarget, string pField, object pValue)
        {
            pTarget.GetType().GetField(pField, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(pTarget, pValue);
        }

        private SettingsScreen.SettingInfo Setting(string pName, string pHandler)
        {
            return new SettingsScreen.SettingInfo { iconName = pName, settingName = pName, buttonNameEnabled = "", buttonNameDisabled = "", availableInPause = true, onClick = new EventDelegate(m_Settings, pHandler), currentValue = new PropertyReference() };
        }

        private static GameObject SettingRow()
        {
            SettingsPanel lRow = new GameObject("SettingRow").AddComponent<SettingsPanel>();
            lRow.name = Add<UILabel>(lRow.transform);
            lRow.icon = Add<UISprite>(lRow.transform);
            lRow.iconSnug = Add<UISprite>(lRow.transform);
            lRow.mainBG = Add<UISprite>(lRow.transform);
            lRow.toggle = Add<UIButton>(lRow.transform);
            lRow.toggleRootOn = new GameObject("On");
            lRow.toggleRootOff = new GameObject("Off");
            lRow.button = Add<UIButton>(lRow.transform);
            lRow.buttonAlpha = Add<UISprite>(lRow.transform);
            lRow.tick = Add<UISprite>(lRow.transform);
            lRow.buttonBG = Add<UISprite>(lRow.transform);
            lRow.buttonText = Add<UILabel>(lRow.transform);
            return lRow.gameObject;
        }

        private static void Step(int pFrames)
        {
            for (int i = 0; i < pFrames; i++)
            {
                PlayerLoop.Step(1f / 30f);
            }
        }

        private SettingsPanel Row(int pIndex)
        {
            return m_Settings.m_table.transform.GetChild(pIndex).GetComponent<SettingsPanel>();
        }

        [Fact]
        public void TheLanguageChosenInTheSettingsIsKeptForTheNextStart()
        {
            SettingsScreen.Instance.ShowMenu();
            Step(2);
            Assert.Equal("Settings", m_Title.text);
            Assert.Equal(new[] { "Language", "Log in", "Redeem", "Restore purchases" }, new[] { Row(0).name.text, Row(1).name.text, Row(2).name.text, Row(3).name.text });

            Row(0).button.SendMessage("OnClick");
            Step(2);
            Assert.Same(m_Languages, UIScreen.TopScreen);
            Assert.Equal(20, m_Languages.m_table.transform.childCount);
            Transform lFrench = m_Languages.m_table.transform.GetChild(17);
            Assert.Equal("Français", lFrench.GetComponentInChildren<UILabel>().text);

            lFrench.GetComponentInChildren<UIButton>().SendMessage("OnClick");
            Assert.Equal("Language", m_MessageTitle.text);
            Assert.Equal("Restart the game to play in the new language.", m_MessageText.text);
            Assert.Equal("fr", PlayerPrefs.GetString("GameLanguage"));
            Assert.Equal("fr", LocalisationManager.Instance.GetLocalisationAs2CharCode());
        }

        [Fact]
        public void SigningInToGooglePlayFromTheSettingsLeavesThePlayerSignedOut()
        {
            SettingsScreen.Instance.ShowMenu();
            Step(2);

            Row(1).button.SendMessage("OnClick");
            Step(2);

            bool lSaved;
            Assert.True(User.Instance.GetSetting("GameCenter", out lSaved));
            Assert.False(lSaved);
            Assert.False(FFAchievementManager.Instance.LoggedIn);
            Assert.False(FFAchievementManager.Instance.IsLoggingIn);
            Assert.Equal("Log in", Row(1).name.text);
        }

        [Fact]
        public void RestoringPurchasesFromTheSettingsReportsNoneRestored()
        {
            SettingsScreen.Instance.ShowMenu();
            Step(2);

            Row(3).button.SendMessage("OnClick");

            Assert.False(UI.Instance.GetPanel("Wait").gameObject.activeSelf);
            Assert.Equal("Restore purchases", m_MessageTitle.text);
            Assert.Equal("Your purchases could not be restored.", m_MessageText.text);
        }

        [Fact]
        public void ThePrivacyMessageIsAcceptedAtStartAndLetsTheGameOn()
        {
            PrivacyMessage lPrivacy = Add<PrivacyMessage>(m_Root);
            lPrivacy.enableOnContinue = new GameObject("Landing");
            lPrivacy.enableOnContinue.SetActive(false);
            Step(2);

            Assert.Equal(1, PlayerPrefs.GetInt(PrivacyMessage.PRIVACY_KEY));
            Assert.True(lPrivacy.enableOnContinue.activeSelf);
            Assert.True(lPrivacy == null);
        }
    }
}
