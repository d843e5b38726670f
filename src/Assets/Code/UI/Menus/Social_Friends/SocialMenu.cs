/*
 * Runs the inner social screen on top of MultiChildMenu. It keeps the gifting page in step with
 * bulletins loaded by the bulletin manager, and it refreshes badges on its panel once the menu
 * finishes moving. It also opens Google Play leaderboards and achievements on request. Most
 * overrides only pass through to the base class.
 */
using UnityEngine;

/// <summary>
/// Menu class that handles social gifting
/// </summary>
public class SocialMenu : MultiChildMenu<SocialMenu>
{
    [SerializeField] private GiftsSocialPage m_GiftingPage = null;

    [SerializeField] private GameObject[] m_KillOnChinaBuild;

    protected override string m_ScreenName
    {
        get
        {
            return "InnerSocialMenu";
        }
    }

    // Methods
    private void Start()
    {
        // Unsubscribing first keeps a single handler from this menu on the bulletin event.
        BulletinManager.Instance.OnBulletinsLoaded -= _OnBulletinsLoaded;
        BulletinManager.Instance.OnBulletinsLoaded += _OnBulletinsLoaded;
    }

	public void DebugGiveCoins()
	{
		// Adds 100000 to the stored coin setting on each call.
		User.Instance.IncrementSetting("Currency_Coins", 100000);
	}

    public override void ShowMenu()
    {
        base.ShowMenu();
    }

	public void ShowLeaderboard()
	{
		GooglePlay.OpenLeaderboard();
	}

	public void ShowAchievements()
	{
		GooglePlay.OpenAchievements();
	}

    public override void ShowMenu_InvokeNextFrame()
    {
        base.ShowMenu_InvokeNextFrame();
    }

    public override void HideMenu()
    {
        base.HideMenu();
    }

    protected override void _FinishedMovingCallback()
    {
        base._FinishedMovingCallback();

        // Badges are refreshed only after movement finishes, on the panel named the same as
        // m_ScreenName.
        BadgeManager.Instance.RefreshBadgesForScreen(GetPanel("InnerSocialMenu"));
    }

    protected override void _CenterOnChildCallback(GameObject lChild)
    {
        base._CenterOnChildCallback(lChild);
    }

    protected override void _OnDragStart()
    {
        base._OnDragStart();
    }

    private void _OnBulletinsLoaded()
    {
        // The manager's whole gift list is handed over each time bulletins load.
        m_GiftingPage.SetGifts(BulletinManager.Instance.giftList);
    }
}
