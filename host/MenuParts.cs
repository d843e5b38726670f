// The game scene's parts of the other menus: settings and language, the social pages, gifting, the main menu's badges and
// the Google Play ids, set as the scene sets them.
using System.Linq;
using System.Reflection;
using UnityEngine;

public static partial class Program
{
    static partial void MenuParts(GameObject pUIRoot)
    {
        // Settings: a row per setting, built in its table from the row template.
        SettingsScreen lSettings = pUIRoot.GetComponentInChildren<SettingsScreen>(true);
        lSettings.m_table.gameObject.AddComponent<FFGrid>();
        Widgets(lSettings.m_settingPrefab.AddComponent<SettingsPanel>());
        AudioController lAudio = GameObject.Find("AudioController").GetComponent<AudioController>();
        lSettings.AllSettings = new[]
        {
            Setting(lSettings, "ButtonIcon_Sound", "Sound", "SettingsSoundCallback", "TurnOff", "TurnOn", new PropertyReference(lAudio, "sfxEnabled")),
            Setting(lSettings, "ButtonIcon_Music", "Music", "SettingsMusicCallback", "TurnOff", "TurnOn", new PropertyReference(lAudio, "musicEnabled")),
            Setting(lSettings, "ButtonIcon_Language", "Language", "SettingsLanguageCallback", "Select", "Select"),
            Setting(lSettings, "ButtonIcon_GooglePlayBadge", "Login", "SettingsStatsCallback", "Connect", "Connect"),
            Setting(lSettings, "ButtonIcon_Redeem", "Redeem", "ButtonOpenRedeemCode", "Open", "Open"),
            Setting(lSettings, "ButtonIcon_Restore", "RestorePurchases", "SettingsRestoreCallback", "Restore", "Restore"),
            Setting(lSettings, "ButtonIcon_Tutorial", "Tutorial", "SettingsTutorialCallback", "Play", "Play"),
        };
        // The language list: a row with its label and button per language.
        LanguagePopup lLanguages = pUIRoot.GetComponentInChildren<LanguagePopup>(true);
        lLanguages.m_table.gameObject.AddComponent<FFGrid>();
        lLanguages.m_languageRowPrefab.AddComponent<UILabel>();
        lLanguages.m_languageRowPrefab.AddComponent<UIButton>();
        // The labels of fixed text on the screens of the settings, the reward code and the shop's disclaimer, each reading its
        // string in the player's language.
        foreach ((string lPanel, string lLabel, string lKey) in new[] { ("SettingsScreen/Settings", "Title", "Settings"), ("LanguagePopup/Language", "Title", "Language"),
            ("RedeemCodePanel/RedeemCodeEntry", "Title", "RedeemCode"), ("RedeemCodePanel/RedeemCodeEntry", "Prompt", "EnterRedeemCode"),
            ("DisclaimerPopup/Disclaimer", "Title", "Disclaimer_Title"), ("DisclaimerPopup/Disclaimer", "Text", "Disclaimer_Text") })
        {
            Child(pUIRoot.transform.Find(lPanel).gameObject, lLabel, typeof(UILabel)).gameObject.AddComponent<UILocalisation>().m_Id = lKey;
        }

        // The social menu: its wheel's items and the pages they name, each a window with its widgets; the gifts page is the
        // third, where the gift badges' path leads (InnerSocialMenu's Gifts, the wheel's badged item, then the Gifts panel's rows).
        SocialMenu lSocial = pUIRoot.GetComponentInChildren<SocialMenu>(true);
        Transform lWheel = ((FFGridWrap)Get(lSocial, "m_WheelGrid")).transform;
        FFWindow[] lPages = { SocialPage(lWheel, "TopRuns", typeof(TopRunsPage)), SocialPage(lWheel, "Friends", typeof(FriendsPage)), SocialPage(lWheel, "Gifts", typeof(GiftsSocialPage)) };
        Set(lSocial, "m_ChildScreens", lPages);
        Object.DestroyImmediate(((Component)Get(lSocial, "m_GiftingPage")).gameObject);
        Component lGifts = lPages[2].GetComponent<GiftsSocialPage>();
        Set(lSocial, "m_GiftingPage", lGifts);
        // The gifts page lists the gifts it holds with no loading spinner, which it would never turn off.
        Object.DestroyImmediate((GameObject)Get(lGifts, "m_LoadingIndicator"));
        lWheel.Find("Gifts").gameObject.AddComponent<UISprite>().gameObject.AddComponent<BadgeComponent>();
        // The rows that the pages copy for each entry of the server's answer: a top run, and its rank's header with its title
        // and best score; a friend with his runs and the badged button that collects them; a gift received with its badge.
        Component lTopRuns = lPages[0].GetComponent<TopRunsPage>();
        Widgets(((GameObject)Get(lTopRuns, "m_ListTemplate")).AddComponent<LeaderboardTile>());
        GameObject lHeader = (GameObject)Get(lTopRuns, "m_HeaderTemplate");
        Widgets(lHeader.AddComponent<LeaderboardTile>());
        Child(lHeader, "Title", typeof(UILabel));
        Child(lHeader, "Best", typeof(UILabel));
        // The top runs' colours by rank (platinum, gold, silver, bronze, then the rest): each header in its medal's colour, the
        // rows in two greys by turns, the text white.
        Set(lTopRuns, "kRankColours", new[] { new Color(0.9f, 0.9f, 0.9f), new Color(1f, 0.84f, 0f), new Color(0.65f, 0.65f, 0.65f), new Color(0.8f, 0.5f, 0.2f), new Color(0.5f, 0.5f, 0.5f) }
            .Select(lMedal => new ColourDataRank { Header = new ColourData { BgColor = lMedal, FgColor = Color.white },
                RowColour1 = new ColourData { BgColor = new Color(0.77f, 0.77f, 0.77f), FgColor = Color.white }, RowColour2 = new ColourData { BgColor = new Color(0.7f, 0.7f, 0.7f), FgColor = Color.white } }).ToArray());
        Component lFriend = ((GameObject)Get(lPages[1].GetComponent<FriendsPage>(), "m_ListTemplate")).AddComponent<RunCountLeaderboardTile>();
        Widgets(lFriend, true);
        ((Component)Get(lFriend, "m_CollectButton")).gameObject.AddComponent<BadgeComponent>();
        Component lGift = ((GameObject)Get(lGifts, "m_ListTemplate")).AddComponent<GiftListTile>();
        Widgets(lGift);
        ((Component)Get(lGift, "m_Button")).gameObject.AddComponent<UISprite>().gameObject.AddComponent<BadgeComponent>();

        // The gift box that the gift screen shows in the mystery box's place, unless the mystery boxes' parts hold it already.
        Transform lBoxes = GameObject.Find("Miderel").GetComponent<MiderelController>().m_CutsceneMysteryBox.transform;
        if (lBoxes.Find("GiftBox") == null)
        {
            Children(lBoxes.gameObject, "GiftBox");
        }
        // The friends to give the opened gift to show over the gift box, which keeps it; a row for each friend, with his
        // picture, his name and the button that gives it.
        GiftBoxGive lGive = pUIRoot.GetComponentInChildren<GiftBoxGive>(true);
        lGive.m_Popup = true;
        Widgets(lGive.GiftFriendPrefab.AddComponent<GiftFriendRow>());

        // Badges: the badge that a badged button shows, its count bound to a label; the main menu's badged buttons, the daily
        // event's opening the event's page.
        BadgeManager lBadges = GameObject.Find("BadgeManager").GetComponent<BadgeManager>();
        lBadges.basicBadge.AddComponent<UISprite>();
        Component lCount = Child(lBadges.basicBadge, "Count", typeof(UILabel));
        lCount.gameObject.AddComponent<PropertyBinding>().target = new PropertyReference(lCount, "text");
        MainMenuScreen lMenu = pUIRoot.GetComponentInChildren<MainMenuScreen>(true);
        GameObject lDailyEvent = (GameObject)Get(lMenu, "m_DailyEvent");
        lDailyEvent.AddComponent<UISprite>();
        lDailyEvent.AddComponent<BadgeComponent>();
        lDailyEvent.AddComponent<UIButton>().onClick.Add(new EventDelegate(lMenu, "OpenDailyEvent"));
        foreach (string lButton in new[] { "Leaderboards", "Celebrity" })
        {
            Child(lDailyEvent.transform.parent.gameObject, lButton, typeof(UISprite)).gameObject.AddComponent<BadgeComponent>();
        }

        // Google Play: the achievements and leaderboards, by the names the code reports them under and their ids.
        FFAchievementManager lAchievements = GameObject.Find("FFAchievementManager").GetComponent<FFAchievementManager>();
        FieldInfo[] lIds = typeof(GPGIDs).GetFields();
        lAchievements.m_Achievements = lIds.Where(lId => lId.Name.StartsWith("achievement_")).Select(lId => new FFAchievementManager.FAchievement { m_Name = Title(lId.Name.Substring(12)), m_ID = (string)lId.GetValue(null) }).ToArray();
        lAchievements.m_Leaderboards = lIds.Where(lId => lId.Name.StartsWith("leaderboard_")).Select(lId => new FFAchievementManager.FLeaderboard { m_Name = "Best" + Title(lId.Name.Substring(12)), m_ID = (string)lId.GetValue(null) }).ToArray();
    }

    // A row of the settings: a toggle where it shows a value (its label by the value), else a button.
    private static SettingsScreen.SettingInfo Setting(SettingsScreen pSettings, string pIcon, string pName, string pHandler, string pEnabled, string pDisabled, PropertyReference pValue = null)
    {
        return new SettingsScreen.SettingInfo { iconName = pIcon, settingName = pName, buttonNameEnabled = pEnabled, buttonNameDisabled = pDisabled,
            onClick = new EventDelegate(pSettings, pHandler), currentValue = pValue ?? new PropertyReference(), availableInPause = true };
    }

    // A page of the social menu: its wheel item and its window, of the same name, which the menu shows.
    private static FFWindow SocialPage(Transform pWheel, string pName, System.Type pPage)
    {
        Children(pWheel.gameObject, pName);
        GameObject lPage = new GameObject(pName);
        lPage.SetActive(false);
        lPage.transform.parent = pWheel.parent;
        lPage.AddComponent<UIPanel>();
        Widgets(lPage.AddComponent(pPage), true);
        return lPage.AddComponent<FFWindow>();
    }

    // "social_butterfly" as "SocialButterfly".
    private static string Title(string pName)
    {
        return string.Concat(pName.Split('_').Select(lWord => char.ToUpperInvariant(lWord[0]) + lWord.Substring(1)));
    }
}
