using JetBrains.Annotations;
using UnityEngine;
// This class simply contains constants that represent MoonBug Function and Toggle Ids - keeps them unique.
// Function and Toggle Id register MUST match the entries in this class
public class MoonBugHelper
{
	// BEWARE!! These constants are the id's for the game's moonbug functions and toggles
	// USE accordingly!!
	public const int FuncId_Optimisation = 0;
    /// <summary>
    /// Function ids run consecutively from 0, so the next free one is 25. Each must be unique among
    /// the function ids.
    /// </summary>
    public const int FuncId_Toggle1390Build = 1;
    public const int FuncId_EndlessOverview = 2;
    public const int FuncId_DifficultyInfo = 3;
    public const int FuncId_CameraFXDebug = 4;
    public const int FuncId_InstantiateTester = 5;
    public const int FuncId_AdMobVideo = 6;
    public const int FuncId_AdMobInterstitial = 7;
    public const int FuncId_Pickup_CoinJump = 8;
    public const int FuncId_Pickup_DoubleJump = 9;
    public const int FuncId_Pickup_RocketBoost = 10;
    public const int FuncId_Pickup_Magnet = 11;
    public const int FuncId_Pickup_MysteryBox = 12;
    public const int FuncId_Pickup_Letter = 13;
    public const int FuncId_ToggleDebugStart = 14;
    public const int FuncId_ToggleGameOverview = 15;
    public const int FuncId_KnockerLeft = 16;
    public const int FuncId_KnockerRight = 17;
    public const int FuncId_DailyEventDebugWindow = 18;
    public const int FuncId_ShowRateMe = 19;
    public const int FuncId_AddTokens = 20;
    public const int FuncId_CompleteWeeklyHunt = 21; //DailyEventManager.OnWeeklyHuntBootService
    public const int FuncId_ToggleMessagemanagerMenu = 22;
    public const int FuncId_Pickup_GiftBox = 23;
    public const int FuncId_UnlockMiderel = 24; // found in StarterPackPanel.cs

	/// <summary>
	/// Toggle ids are numbered separately from function ids, so both groups start at 0.
	/// </summary>
	public const int ToggleId_Invincibility = 0;
	public const int ToggleId_Advance = 1;
	public const int ToggleId_TopSpeed = 2;
	public const int ToggleId_DebugControls = 3;
	public const int ToggleId_SlideRunning = 4;
	public const int ToggleId_Lod = 5;

	/// <summary>
	/// 6 and 7 are not declared here. As the note at the end says, ids may be declared where they
	/// are used, so search before reusing them.
	/// </summary>
	public const int ToggleId_Everyplay = 8;
	/// <summary>
	/// 9 is skipped as well.
	/// </summary>
	public const int ToggleId_SFX = 10;
	public const int ToggleId_UI = 11;
	public const int ToggleId_FaceChanges = 12;
	public const int ToggleId_LaneItems = 13;
	public const int ToggleId_Decorations = 14;
	public const int ToggleId_BaseMesh = 15;
	public const int ToggleId_EndlessHUD = 16;

    /// <summary>
    /// The next toggle id unused in this file is 18.
    /// </summary>
    public const int ToggleId_LocalNotificationTest = 17;
    // note: not all Ids are found here. They may be declared in the file where the moonbug function is used.
}
