/*
 * Defines analytics category names as public string constants so other code can pass them by name.
 * It also collects them into two private lists: ALL_CATS with the general game categories, and
 * GOOGLE_CATS with event-style names such as ad shown, purchase and time between sessions. Start
 * has an empty body.
 */
using System.Collections.Generic;
using UnityEngine;

public class HSSMetrics : MonoBehaviour {

	public const string CAT_ECONOMY = "Economy";
	public const string CAT_GAMEPLAY = "GamePlay";
	public const string CAT_SAVE_ME = "SaveMe";
	public const string CAT_ADVERT = "Adverts";
	public const string CAT_BOSS = "Boss";
	public const string CAT_EQUIPS = "Equips";
	public const string CAT_MISSIONS = "Missions";
	public const string CAT_UI = "UI";
	public const string CAT_MISC = "Misc";
	public const string CAT_SOCIAL = "Social";
	public const string CAT_TUTORIAL = "Tutorial";

	//google category
	public const string CAT_GOOGLE_AD_SHOWN = "AdvertShown";
	public const string CAT_GOOGLE_AD_FAILED = "AdvertFailedToShow";
	public const string CAT_GOOGLE_MISSON_COMPLETE = "NewMissionComplete";
	public const string CAT_GOOGLE_PURCHASE = "Purchase";

	public const string CAT_GOOGLE_TIME_BETWEEN_SESSIONS = "TimeBetweenSessions";
	public const string CAT_GOOGLE_DAILY_STREAK = "DailyChallengeStreak";
	public const string CAT_GOOGLE_DAILY_VIDEO = "DailyVideoAd";
	public const string CAT_GOOGLE_STARTER_PROMO = "StarterPackPromo";
	public const string CAT_GOOGLE_IAP = "Purchase_IAP";

	/// <summary>
	/// Holds the eleven general categories; CAT_SOCIAL comes before CAT_SAVE_ME here, so the list
	/// order differs from the declaration order above.
	/// </summary>
	List<string> ALL_CATS = new List<string> { CAT_ECONOMY, CAT_GAMEPLAY, 
		CAT_SOCIAL, CAT_SAVE_ME, CAT_ADVERT, CAT_BOSS, CAT_EQUIPS, 
		CAT_MISSIONS, CAT_UI, CAT_MISC, CAT_TUTORIAL };
	
	/// <summary>
	/// Holds all nine event-style constants in their declaration order.
	/// </summary>
	List<string> GOOGLE_CATS = new List<string> { 	CAT_GOOGLE_AD_SHOWN, 
													CAT_GOOGLE_AD_FAILED,
													CAT_GOOGLE_MISSON_COMPLETE,
													CAT_GOOGLE_PURCHASE,
													CAT_GOOGLE_TIME_BETWEEN_SESSIONS,

													CAT_GOOGLE_DAILY_STREAK,
													CAT_GOOGLE_DAILY_VIDEO,
													CAT_GOOGLE_STARTER_PROMO,
													CAT_GOOGLE_IAP};

	// Use this for initialization
	void Start () {
	
	}
}
