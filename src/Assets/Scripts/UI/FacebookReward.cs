/*
 * Grants the configured Facebook sign-in rewards. ApplyRewards hides this screen, then walks
 * GameController's reward list and adds each quantity to the matching user counter, or for the
 * gold lucky dice entry opens the mystery box rewards page with the Super type. It then refreshes
 * the displayed values and the main menu badges.
 */
using UnityEngine;

public class FacebookReward : UISingletonScreen<FacebookReward>
{
    protected override string m_ScreenName
    {
        get
        {
            return ("FacebookReward");
        }
    }

    /// <summary>
    /// Entries are applied in list order, and entries of the same type add up: coin entries of 100
    /// and 50 give 150 coins. Types without a case are skipped.
    /// </summary>
    public void ApplyRewards()
    {
        HideMenu();

        for (int i = 0; i < GameController.Instance.facebookLoginRewards.Length; ++i)
        {
            switch ( GameController.Instance.facebookLoginRewards[i].rewardType )
            {
                case( GameController.FacebookSigninRewards.ERewardType.kRewardCoins ):
                    User.Instance.IncrementSetting("Currency_Coins", GameController.Instance.facebookLoginRewards[i].quantity  );
                    break;
                case( GameController.FacebookSigninRewards.ERewardType.kRewardGems ):
                    User.Instance.IncrementSetting("Currency_Gems", GameController.Instance.facebookLoginRewards[i].quantity  );
                    break;
                case ( GameController.FacebookSigninRewards.ERewardType.kRewardBoostStart ):
                    //Boost Start
                    User.Instance.IncrementSetting("Boost_BoostStart",GameController.Instance.facebookLoginRewards[i].quantity  );
                    break;
                case ( GameController.FacebookSigninRewards.ERewardType.kRewardScoreBoost ):
                    //Score Multiplier
                    User.Instance.IncrementSetting("Boost_ScoreBoost", GameController.Instance.facebookLoginRewards[i].quantity  );
                    break;
                case ( GameController.FacebookSigninRewards.ERewardType.kRewardBoards ):
                    //Boards
                    User.Instance.IncrementSetting("Boost_Skateboard", GameController.Instance.facebookLoginRewards[i].quantity  );
                    break;
                case (GameController.FacebookSigninRewards.ERewardType.kGoldLuckyDice):
                    // The type is set before ShowMenu so that the page opens already showing Super
                    // box rewards.
                    MysteryBoxRewardsPage.SetType(MysteryBoxManager.EMysteryBoxType.Super);
                    UISingletonScreen<MysteryBoxRewardsPage>.Instance.ShowMenu();
                    break;
                default:
                    break;
            }
        }

        // Runs after every increment so that the screens show the new totals.
        UI.Instance.UpdateValues();

        //Refresh MainMenu panel
        BadgeManager.Instance.RefreshBadgesForScreen(UI.Instance.GetPanel("MainMenu"));
    }
}
