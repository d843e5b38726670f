/*
 * Maps a fully qualified type name string to a new instance of that type built with its
 * parameterless constructor. It returns the instance as System.Object, so the caller has to cast
 * it to the type it expects. The single static method keeps no state: each call runs one string
 * switch, builds one object and shares nothing with other calls. A name that matches no case
 * returns null instead of throwing. That includes null, a short name without its namespace, and a
 * name in different letter case, so callers must check the result before using it.
 */
using System;

namespace EvneDor
{
/// <summary>
/// Declares no fields and only the static lookup below, so no instance of this class is needed to
/// use it.
/// </summary>
public class FuzzNetObjectCreator{
        
        /// <summary>
        /// The match is exact and case-sensitive. "EvneDor.Store.Core.StoreItem" returns a new
        /// StoreItem, while "StoreItem" or "evnedor.store.core.storeitem" reach the default branch
        /// and return null. A type that is not listed here cannot be produced even if it exists, so
        /// supporting a new type means adding both a case label and its construction.
        /// </summary>
        public static System.Object CreateObject(string classname) 
        { 
                // A null classname matches none of the string labels and falls to the default
                // branch, so it yields null rather than an exception. C# rejects duplicate case
                // labels at compile time, so each name maps to at most one type.
                switch(classname)
                { 
		
                // These types sit directly in the EvneDor namespace, so the construction uses the
                // short name while the key still carries the EvneDor prefix. Key text and
                // constructed type are kept in step by hand, and nothing checks that they name the
                // same class.
                case "EvneDor.FuzzNetSession":
                        return ( new FuzzNetSession()); 
                case "EvneDor.FuzzNetError":
                        return ( new FuzzNetError()); 
                case "EvneDor.DownForMaintenanceError":
                        return ( new DownForMaintenanceError()); 
                case "EvneDor.SessionAuthenticationError":
                        return ( new SessionAuthenticationError()); 
                case "EvneDor.VoidResponse":
                        return ( new VoidResponse()); 
                // From here on each key repeats the full namespace path written in its new
                // expression, including doubled segments such as AdPriority.AdPriority. Leaving
                // the repeated segment out of the key makes the lookup miss and return null.
                case "EvneDor.AdPriority.AdPriority.AdSectorMetaData":
                        return ( new EvneDor.AdPriority.AdPriority.AdSectorMetaData()); 
                case "EvneDor.AdPriority.AdPriority.AdSector":
                        return ( new EvneDor.AdPriority.AdPriority.AdSector()); 
                case "EvneDor.AdPriority.AdPriority.ProviderTier":
                        return ( new EvneDor.AdPriority.AdPriority.ProviderTier()); 
                case "EvneDor.AdPriority.AdPriority.GetAdPriorityResponse":
                        return ( new EvneDor.AdPriority.AdPriority.GetAdPriorityResponse()); 
                // Bulletin, UserBulletin, ReceiptBulletin and GlobalBulletin are separate keys,
                // and each case constructs exactly the type it names. Asking for one never yields
                // another, whatever the relation between the classes.
                case "EvneDor.Bulletin.Core.Bulletin":
                        return ( new EvneDor.Bulletin.Core.Bulletin()); 
                case "EvneDor.Bulletin.Core.UserBulletin":
                        return ( new EvneDor.Bulletin.Core.UserBulletin()); 
                case "EvneDor.Bulletin.Core.ReceiptBulletin":
                        return ( new EvneDor.Bulletin.Core.ReceiptBulletin()); 
                case "EvneDor.Bulletin.Core.GlobalBulletin":
                        return ( new EvneDor.Bulletin.Core.GlobalBulletin()); 
                case "EvneDor.Bulletin.Core.GetActiveBulletinsResponse":
                        return ( new EvneDor.Bulletin.Core.GetActiveBulletinsResponse()); 
                // Each case returns at once, so the order of the labels does not affect the
                // result. A new label can go anywhere in the switch, even after the default label.
                case "EvneDor.CallToAction.CallToAction.SalesDataResponse":
                        return ( new EvneDor.CallToAction.CallToAction.SalesDataResponse()); 
                case "EvneDor.CallToAction.CallToAction.SalesData":
                        return ( new EvneDor.CallToAction.CallToAction.SalesData()); 
                case "EvneDor.Facebook.Friends.GetFacebookFriendsResponse":
                        return ( new EvneDor.Facebook.Friends.GetFacebookFriendsResponse()); 
                case "EvneDor.Facebook.SignIn.ConnectFacebookResponse":
                        return ( new EvneDor.Facebook.SignIn.ConnectFacebookResponse()); 
                case "EvneDor.Facebook.SignIn.FacebookRequiresLogin":
                        return ( new EvneDor.Facebook.SignIn.FacebookRequiresLogin()); 
                case "EvneDor.GenericConfiguration.Core.GetGenericConfigurationResponse":
                        return ( new EvneDor.GenericConfiguration.Core.GetGenericConfigurationResponse()); 
                case "EvneDor.GeoIP.GeoLocation.GetRegionInformationResponse":
                        return ( new EvneDor.GeoIP.GeoLocation.GetRegionInformationResponse()); 
                // Keys are compared as whole strings, never by prefix. A name that only starts
                // with a listed namespace, such as EvneDor.MiderelTrollRace2.Challenge on its own,
                // returns null.
                case "EvneDor.MiderelTrollRace2.Challenge.ChallengeResponse":
                        return ( new EvneDor.MiderelTrollRace2.Challenge.ChallengeResponse()); 
                case "EvneDor.MiderelTrollRace2.Challenge.SelnorelChallengeReward":
                        return ( new EvneDor.MiderelTrollRace2.Challenge.SelnorelChallengeReward()); 
                case "EvneDor.MiderelTrollRace2.Challenge.SelnorelChallengeBasic":
                        return ( new EvneDor.MiderelTrollRace2.Challenge.SelnorelChallengeBasic()); 
                case "EvneDor.MiderelTrollRace2.Challenge.SelnorelChallengeDaily":
                        return ( new EvneDor.MiderelTrollRace2.Challenge.SelnorelChallengeDaily()); 
                case "EvneDor.MiderelTrollRace2.Challenge.SelnorelEventChallenge":
                        return ( new EvneDor.MiderelTrollRace2.Challenge.SelnorelEventChallenge()); 
                // DailyChallenge.DailyChallengeResponse and Challenge.ChallengeResponse live in
                // different namespaces, and only the full key decides which one is built.
                case "EvneDor.MiderelTrollRace2.DailyChallenge.DailyChallengeResponse":
                        return ( new EvneDor.MiderelTrollRace2.DailyChallenge.DailyChallengeResponse()); 
                case "EvneDor.MiderelTrollRace2.DailyEventBulletins.DailyEventBulletin":
                        return ( new EvneDor.MiderelTrollRace2.DailyEventBulletins.DailyEventBulletin()); 
                case "EvneDor.MiderelTrollRace2.DailyEventBulletins.DailyEventCharacterBonus":
                        return ( new EvneDor.MiderelTrollRace2.DailyEventBulletins.DailyEventCharacterBonus()); 
                case "EvneDor.MiderelTrollRace2.DailyEventBulletins.DailyEventTemporaryItem":
                        return ( new EvneDor.MiderelTrollRace2.DailyEventBulletins.DailyEventTemporaryItem()); 
                case "EvneDor.MiderelTrollRace2.DailyEventBulletins.DailyEventMysteryBoxBonus":
                        return ( new EvneDor.MiderelTrollRace2.DailyEventBulletins.DailyEventMysteryBoxBonus()); 
                case "EvneDor.MiderelTrollRace2.DailyEventBulletins.DailyEventItemTrial":
                        return ( new EvneDor.MiderelTrollRace2.DailyEventBulletins.DailyEventItemTrial()); 
                case "EvneDor.MiderelTrollRace2.DailyEventBulletins.DailyEventOutfitDiscount":
                        return ( new EvneDor.MiderelTrollRace2.DailyEventBulletins.DailyEventOutfitDiscount()); 
                case "EvneDor.MiderelTrollRace2.DailyEventBulletins.DailyEventItemDiscount":
                        return ( new EvneDor.MiderelTrollRace2.DailyEventBulletins.DailyEventItemDiscount()); 
                case "EvneDor.MiderelTrollRace2.DailyEventBulletins.ItemSet":
                        return ( new EvneDor.MiderelTrollRace2.DailyEventBulletins.ItemSet()); 
                case "EvneDor.MiderelTrollRace2.DailyEventBulletins.DailyEventFootballBonus":
                        return ( new EvneDor.MiderelTrollRace2.DailyEventBulletins.DailyEventFootballBonus()); 
                case "EvneDor.MiderelTrollRace2.EventChallengeLeaderboards.GetChallengeLeaderboardResponse":
                        return ( new EvneDor.MiderelTrollRace2.EventChallengeLeaderboards.GetChallengeLeaderboardResponse()); 
                // The type shares its name with its namespace segment, and the key must still
                // contain both segments. "EvneDor.MiderelTrollRace2.FriendChallenge" alone returns
                // null.
                case "EvneDor.MiderelTrollRace2.FriendChallenge.FriendChallenge":
                        return ( new EvneDor.MiderelTrollRace2.FriendChallenge.FriendChallenge()); 
                case "EvneDor.MiderelTrollRace2.FriendChallenge.GetFriendChallengesResponse":
                        return ( new EvneDor.MiderelTrollRace2.FriendChallenge.GetFriendChallengesResponse()); 
                case "EvneDor.MiderelTrollRace2.FriendChase.FriendChaseScore":
                        return ( new EvneDor.MiderelTrollRace2.FriendChase.FriendChaseScore()); 
                case "EvneDor.MiderelTrollRace2.FriendChase.GetFriendChaseStreamResponse":
                        return ( new EvneDor.MiderelTrollRace2.FriendChase.GetFriendChaseStreamResponse()); 
                case "EvneDor.MiderelTrollRace2.GameBulletins.SalesBulletin":
                        return ( new EvneDor.MiderelTrollRace2.GameBulletins.SalesBulletin()); 
                case "EvneDor.MiderelTrollRace2.GameBulletins.PushSalesBulletin":
                        return ( new EvneDor.MiderelTrollRace2.GameBulletins.PushSalesBulletin()); 
                case "EvneDor.MiderelTrollRace2.GameBulletins.OutfitSaleBulletin":
                        return ( new EvneDor.MiderelTrollRace2.GameBulletins.OutfitSaleBulletin()); 
                case "EvneDor.MiderelTrollRace2.GhostHack.RetrieveGhostHackResponse":
                        return ( new EvneDor.MiderelTrollRace2.GhostHack.RetrieveGhostHackResponse()); 
                case "EvneDor.MiderelTrollRace2.Gifting.GiftBulletin":
                        return ( new EvneDor.MiderelTrollRace2.Gifting.GiftBulletin()); 
                case "EvneDor.MiderelTrollRace2.LeaderboardOverride.DecoratedLeaderboardEntry":
                        return ( new EvneDor.MiderelTrollRace2.LeaderboardOverride.DecoratedLeaderboardEntry()); 
                case "EvneDor.MiderelTrollRace2.LeaderboardOverride.FriendRunCounter":
                        return ( new EvneDor.MiderelTrollRace2.LeaderboardOverride.FriendRunCounter()); 
                case "EvneDor.MiderelTrollRace2.LeaderboardOverride.GetFriendRaceCountsResponse":
                        return ( new EvneDor.MiderelTrollRace2.LeaderboardOverride.GetFriendRaceCountsResponse()); 
                case "EvneDor.MiderelTrollRace2.LeaderboardOverride.GetLastWeeksLeaderboardRankResponse":
                        return ( new EvneDor.MiderelTrollRace2.LeaderboardOverride.GetLastWeeksLeaderboardRankResponse()); 
                case "EvneDor.MiderelTrollRace2.LeaderboardOverride.WeeklyRankedLeaderboardResponse":
                        return ( new EvneDor.MiderelTrollRace2.LeaderboardOverride.WeeklyRankedLeaderboardResponse()); 
                case "EvneDor.MiderelTrollRace2.MysteryBox.MysteryBoxPrize":
                        return ( new EvneDor.MiderelTrollRace2.MysteryBox.MysteryBoxPrize()); 
                case "EvneDor.MiderelTrollRace2.MysteryBox.MysteryBoxResponse":
                        return ( new EvneDor.MiderelTrollRace2.MysteryBox.MysteryBoxResponse()); 
                case "EvneDor.MiderelTrollRace2.StoreItems.CoinPackage":
                        return ( new EvneDor.MiderelTrollRace2.StoreItems.CoinPackage()); 
                case "EvneDor.MiderelTrollRace2.StoreItems.GemPackage":
                        return ( new EvneDor.MiderelTrollRace2.StoreItems.GemPackage()); 
                case "EvneDor.MiderelTrollRace2.StoreItems.TokenPackage":
                        return ( new EvneDor.MiderelTrollRace2.StoreItems.TokenPackage()); 
                case "EvneDor.MiderelTrollRace2.StoreItems.FacebookPackage":
                        return ( new EvneDor.MiderelTrollRace2.StoreItems.FacebookPackage()); 
                case "EvneDor.MiderelTrollRace2.StoreItems.GenericUpgrade":
                        return ( new EvneDor.MiderelTrollRace2.StoreItems.GenericUpgrade()); 
                case "EvneDor.MiderelTrollRace2.StoreItems.ItemReferenceReward":
                        return ( new EvneDor.MiderelTrollRace2.StoreItems.ItemReferenceReward()); 
                case "EvneDor.MiderelTrollRace2.StoreItems.RocketUpgrade":
                        return ( new EvneDor.MiderelTrollRace2.StoreItems.RocketUpgrade()); 
                case "EvneDor.MiderelTrollRace2.StoreItems.DoubleJumpUpgrade":
                        return ( new EvneDor.MiderelTrollRace2.StoreItems.DoubleJumpUpgrade()); 
                case "EvneDor.MiderelTrollRace2.StoreItems.CoinBagUpgrade":
                        return ( new EvneDor.MiderelTrollRace2.StoreItems.CoinBagUpgrade()); 
                case "EvneDor.MiderelTrollRace2.StoreItems.MagnetUpgrade":
                        return ( new EvneDor.MiderelTrollRace2.StoreItems.MagnetUpgrade()); 
                case "EvneDor.MiderelTrollRace2.StoreItems.ScoreMultiplierUpgrade":
                        return ( new EvneDor.MiderelTrollRace2.StoreItems.ScoreMultiplierUpgrade()); 
                case "EvneDor.MiderelTrollRace2.StoreItems.ScoreMultiplierBooster":
                        return ( new EvneDor.MiderelTrollRace2.StoreItems.ScoreMultiplierBooster()); 
                // The key spells CoinMultiplerUpgrade exactly as the class is named. Renaming the
                // class without the key either breaks the build at the new expression or leaves
                // callers matching only the old text.
                case "EvneDor.MiderelTrollRace2.StoreItems.CoinMultiplerUpgrade":
                        return ( new EvneDor.MiderelTrollRace2.StoreItems.CoinMultiplerUpgrade()); 
                case "EvneDor.MiderelTrollRace2.StoreItems.MiderelUpgrade":
                        return ( new EvneDor.MiderelTrollRace2.StoreItems.MiderelUpgrade()); 
                case "EvneDor.MiderelTrollRace2.StoreItems.SkateboardUpgrade":
                        return ( new EvneDor.MiderelTrollRace2.StoreItems.SkateboardUpgrade()); 
                case "EvneDor.MiderelTrollRace2.StoreItems.CoinJumpUpgrade":
                        return ( new EvneDor.MiderelTrollRace2.StoreItems.CoinJumpUpgrade()); 
                case "EvneDor.MiderelTrollRace2.StoreItems.BoostStartUpgrade":
                        return ( new EvneDor.MiderelTrollRace2.StoreItems.BoostStartUpgrade()); 
                case "EvneDor.MiderelTrollRace2.StoreItems.InvincibilityUpgrade":
                        return ( new EvneDor.MiderelTrollRace2.StoreItems.InvincibilityUpgrade()); 
                case "EvneDor.MiderelTrollRace2.StoreItems.GenericRewardPackage":
                        return ( new EvneDor.MiderelTrollRace2.StoreItems.GenericRewardPackage()); 
                case "EvneDor.MiderelTrollRace2.StoreItems.BoostStartRewardPackage":
                        return ( new EvneDor.MiderelTrollRace2.StoreItems.BoostStartRewardPackage()); 
                case "EvneDor.MiderelTrollRace2.StoreItems.SkateboardRewardPackage":
                        return ( new EvneDor.MiderelTrollRace2.StoreItems.SkateboardRewardPackage()); 
                case "EvneDor.MiderelTrollRace2.StoreItems.ObjectTagRewardPackage":
                        return ( new EvneDor.MiderelTrollRace2.StoreItems.ObjectTagRewardPackage()); 
                case "EvneDor.MiderelTrollRace2.StoreItems.CoinRewardPackage":
                        return ( new EvneDor.MiderelTrollRace2.StoreItems.CoinRewardPackage()); 
                case "EvneDor.MiderelTrollRace2.StoreItems.GemRewardPackage":
                        return ( new EvneDor.MiderelTrollRace2.StoreItems.GemRewardPackage()); 
                // Because keys are full paths, the same short name could appear under two
                // namespaces without clashing. Only an identical full string would be rejected as
                // a duplicate label.
                case "EvneDor.Leaderboards.Ranked.LeaderboardRank":
                        return ( new EvneDor.Leaderboards.Ranked.LeaderboardRank()); 
                case "EvneDor.Leaderboards.Ranked.GetRankedLeaderboardResponse":
                        return ( new EvneDor.Leaderboards.Ranked.GetRankedLeaderboardResponse()); 
                case "EvneDor.Leaderboards.Ranked.GetRanksListResponse":
                        return ( new EvneDor.Leaderboards.Ranked.GetRanksListResponse()); 
                case "EvneDor.Leaderboards.Ranked.RankedLeaderboardNotReady":
                        return ( new EvneDor.Leaderboards.Ranked.RankedLeaderboardNotReady()); 
                case "EvneDor.Leaderboards.Standard.LeaderboardEntry":
                        return ( new EvneDor.Leaderboards.Standard.LeaderboardEntry()); 
                case "EvneDor.Leaderboards.Standard.GetLeaderboardResponse":
                        return ( new EvneDor.Leaderboards.Standard.GetLeaderboardResponse()); 
                case "EvneDor.Localisation.Core.GetLocalisedStringsResponse":
                        return ( new EvneDor.Localisation.Core.GetLocalisedStringsResponse()); 
                case "EvneDor.NonSocialNetwork.SignIn.ConnectNonSocialResponse":
                        return ( new EvneDor.NonSocialNetwork.SignIn.ConnectNonSocialResponse()); 
                case "EvneDor.NonSocialNetwork.SignIn.UserNameAlreadyExists":
                        return ( new EvneDor.NonSocialNetwork.SignIn.UserNameAlreadyExists()); 
                case "EvneDor.Ribbit.LoadBalancing.GetServerListResponse":
                        return ( new EvneDor.Ribbit.LoadBalancing.GetServerListResponse()); 
                case "EvneDor.Session.Simple.SimpleSignInResponse":
                        return ( new EvneDor.Session.Simple.SimpleSignInResponse()); 
                case "EvneDor.SimpleIAP.SimpleVerification.VerifyReceiptResponse":
                        return ( new EvneDor.SimpleIAP.SimpleVerification.VerifyReceiptResponse()); 
                case "EvneDor.Store.Cache.GetStoreDataVersionResponse":
                        return ( new EvneDor.Store.Cache.GetStoreDataVersionResponse()); 
                // Every call constructs a fresh object, so two lookups of the same key return two
                // distinct instances. Changing one returned object has no effect on what later
                // lookups produce.
                case "EvneDor.Store.Core.StoreCostPackage":
                        return ( new EvneDor.Store.Core.StoreCostPackage()); 
                case "EvneDor.Store.Core.StoreRewardPackage":
                        return ( new EvneDor.Store.Core.StoreRewardPackage()); 
                case "EvneDor.Store.Core.InAppPurchaseCost":
                        return ( new EvneDor.Store.Core.InAppPurchaseCost()); 
                case "EvneDor.Store.Core.StoreItem":
                        return ( new EvneDor.Store.Core.StoreItem()); 
                case "EvneDor.Store.Core.StoreFront":
                        return ( new EvneDor.Store.Core.StoreFront()); 
                case "EvneDor.Store.Core.GetStoreFrontsResponse":
                        return ( new EvneDor.Store.Core.GetStoreFrontsResponse()); 
                case "EvneDor.Store.Core.PurchaseFailed":
                        return ( new EvneDor.Store.Core.PurchaseFailed()); 
                // Each construction runs the type's parameterless constructor. A type added to the
                // switch needs one that this class can access, or the build fails.
                case "EvneDor.Store.FlashSales.GetFlashSalesResponse":
                        return ( new EvneDor.Store.FlashSales.GetFlashSalesResponse()); 
                case "EvneDor.Store.FlashSales.FlashSaleGroup":
                        return ( new EvneDor.Store.FlashSales.FlashSaleGroup()); 
                case "EvneDor.Store.FlashSales.FlashSalesRestriction":
                        return ( new EvneDor.Store.FlashSales.FlashSalesRestriction()); 
                case "EvneDor.Store.FlashSales.FlashSale":
                        return ( new EvneDor.Store.FlashSales.FlashSale()); 
                case "EvneDor.Store.FlashSales.NotificationInformation":
                        return ( new EvneDor.Store.FlashSales.NotificationInformation()); 
                case "EvneDor.Store.FlashSales.BannerInformation":
                        return ( new EvneDor.Store.FlashSales.BannerInformation()); 
                case "EvneDor.Store.RewardCode.RedeemRewardCodeResponse":
                        return ( new EvneDor.Store.RewardCode.RedeemRewardCodeResponse()); 
                case "EvneDor.Store.RewardCode.NoSuchRewardCode":
                        return ( new EvneDor.Store.RewardCode.NoSuchRewardCode()); 
                // Adding a type means pairing its full namespace-qualified name in the label with
                // the same path in the new expression, as in this last entry.
                case "EvneDor.UserAccount.Common.BasicSocialUserInformation":
                        return ( new EvneDor.UserAccount.Common.BasicSocialUserInformation()); 
               
                // Unknown names and null end here. Returning null instead of throwing leaves it to
                // the caller to report or ignore a type name it could not resolve.
                default:
                        return null;
               
                }
        }
	
}
}
