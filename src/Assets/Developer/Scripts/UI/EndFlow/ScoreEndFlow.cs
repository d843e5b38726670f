/*
 * Runs the results screen shown after a run, recording the run's rewards and stats once and then
 * playing a staged reveal. ShowMenu resets the view, fills the summary tiles and calls
 * ResultInitCallbackOld while m_Awarded is still false, so coins, bests, stats and analytics are
 * recorded for that showing. Once StartCounting is called, m_CurrentState moves through Counting,
 * HighScore, BottomTween and Complete via ShowCompleteScore, _HighScoreTrigger, _HighScoreComplete
 * and BottomTweenComplete, and Next lets a tap finish whichever stage is running. Update keeps the
 * character render in step with the tweened focal transform and loops the idle animation using
 * m_AnimTimer. HideMenu puts the tweens and focal transform back and clears m_Awarded so the next
 * run is recorded again.
 */
using EvneDor;
using MiderelTrollRace2 = EvneDor.MiderelTrollRace2;
using BrivaRo.Adverts;
using BrivaRo.Metrics;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using LeaderboardType = EvneDor.MiderelTrollRace2.Leaderboard.LeaderboardType;

public class ScoreEndFlow : EndFlowPage<ScoreEndFlow>
{
	#region Enums

	/// <summary>
	/// Stages of the reveal; Next finishes the stage named here, and does nothing in InitialIntro
	/// or Complete.
	/// </summary>
	private enum State
	{
		InitialIntro	= 0,
		Counting		= 1,
		HighScore		= 2,
		BottomTween		= 3,
		Complete		= 4
	}

	#endregion
	#region Fields

	/// <summary>
	/// Looked up under persistentDataPath by _CaptureScreenshot, which also builds a name with a
	/// "Scaled_" prefix.
	/// </summary>
	private const string SCREENSHOT_NAME = "SuperStarsShare.png";

	[Header( "-= Score Group =-" )]
	[SerializeField]
	private GameObject m_ScoreGroup;
	[SerializeField]
	private BlurCounter m_ScoreLabel;
	[SerializeField]
	private TweenPosition m_InitialScoreTween;
	[SerializeField]
	private GameObject m_HighScoreBanner;
	/// <summary>
	/// Seconds passed to CountUp when the score label counts from zero to the run score.
	/// </summary>
	[SerializeField]
	private float m_CountingTime;

	[Header( "-= Bottom Group =-" )]
	[SerializeField]
	private TweenPosition m_BottomIntroTween;
	[SerializeField]
	private GameObject m_TileGroup;
	[SerializeField]
	private UIGrid m_TileGrid;
	[SerializeField]
	private BlurCounter m_GoldLabel;
	[SerializeField]
	private GameObject m_DoubleButton;
	[SerializeField]
	private GameObject m_HomeButton;
	[SerializeField]
	private GameObject m_PlayButton;
	[SerializeField]
	private UIGrid m_ButtonGrid;

	[Header( "-= Character Rendering =-" )]
	[SerializeField]
	private Transform m_FocalControllerRonaldo;
	[SerializeField]
	private Transform m_FocalControllerMiderel;
	
	/// <summary>
	/// Chosen in ShowMenu from the two serialized focal transforms by character index; its
	/// position, x scale and y rotation are what Update hands to the character display each frame.
	/// </summary>
	private Transform m_FocalController;
	private TweenPosition m_FocalPositionTween;
	private TweenScale m_FocalScaleTween;

	[Header( "-= Particles =-" )]
	[SerializeField]
	private float m_HighScoreDuration;
	/// <summary>
	/// Seconds waited after starting each high-score particle system before starting the next one.
	/// </summary>
	[SerializeField]
	private float m_ParticleDelayStep;
	[SerializeField]
	private ParticleSystem[] m_HighScoreParticles;

	[Header( "-= Audio =-" )]
	[SerializeField]
	private AudioSource m_HighScoreAudio;

	// To tween off for China IAA
	[Header( "-= China Specific =-" )]
	[SerializeField]
	private TweenPosition m_ChinaLogo;

	/// <summary>
	/// Filled in ShowMenu from the children of this page, inactive ones included, and written by
	/// _InitialiseTiles.
	/// </summary>
	private SaveMeTile[] m_SaveMeTiles;
	private TweenScale m_ScoreScaleTween;
	private TweenPosition m_ScorePositionTween;
	/// <summary>
	/// Makes the recording in ResultInitCallbackOld happen once per showing: it is false until the
	/// end of ShowMenu and reset in HideMenu, so a repeat ShowMenu without HideMenu does not add
	/// the run's coins or stats again.
	/// </summary>
	private bool m_Awarded;
	private State m_CurrentState;
	/// <summary>
	/// Stored best score minus this run's score, taken before ResultInitCallbackOld runs; negative
	/// means a new best, e.g. best 1200 and score 1500 gives -300.
	/// </summary>
	private int m_HighScoreDiff;
	/// <summary>
	/// Set by StartTutorialStep and consumed once by HomePressed, which then sets up the purchase
	/// tutorial UI.
	/// </summary>
	private bool tutorialWaitingForButtonTween;
	private float m_Timer;
	/// <summary>
	/// Seconds into the current HighscoreIdle loop; _HighScoreTrigger makes it negative so Update
	/// waits that much longer before queuing idle again.
	/// </summary>
	private float m_AnimTimer;

	/// <summary>
	/// Set by _CaptureScreenshot only when the screenshot file appeared before its timeout.
	/// </summary>
	private bool m_HasScreenshot;
	private Texture2D m_Screenshot;

	#endregion
	#region Properties

	protected override string m_ScreenName
	{
		get
		{
			return "ScoreEndFlowInner";
		}
	}

	#endregion
	#region Methods

	public override void ShowMenu()
	{
		// Hide the China logo.
		m_ChinaLogo.gameObject.SetActive( false );

		base.ShowMenu();

		m_CurrentState = State.InitialIntro;

		// Read here, before ResultInitCallbackOld updates any stored bests further down.
		m_HighScoreDiff = User.Instance.BestScore - (int)UI.Instance.m_Score;

		m_HighScoreBanner.SetActive( false );
		
		// Coins are shown at their final value straight away; only _DoubleVideoCallback animates
		// this label.
		m_GoldLabel.ShowValue( (int)UI.Instance.m_Coins );

		m_SaveMeTiles = GetComponentsInChildren<SaveMeTile>( true );

		m_DoubleButton.SetActive( MiderelAdverts.Instance.IsAdSectorAvailable( MiderelAdverts.AdSector.DOUBLE_VIDEO ) && (int)UI.Instance.m_Coins > 0 );
		m_DoubleButton.SetActive(false);

		// Depends on m_SaveMeTiles and m_HighScoreDiff, which are set just above.
		_InitialiseTiles();
		
		// The label starts at zero so the later CountUp starts from a blank score.
		m_ScoreLabel.ShowValue(0);

		m_ScoreScaleTween = m_ScoreGroup.GetComponent<TweenScale>();
		// The score group's tweens are rewound and held off so they play only when
		// _HighScoreComplete starts them.
		m_ScoreScaleTween.ResetToBeginning();
		m_ScoreScaleTween.enabled = false;

		m_ScorePositionTween = m_ScoreGroup.GetComponent<TweenPosition>();
		m_ScorePositionTween.ResetToBeginning();
		m_ScorePositionTween.enabled = false;

		// Single-run thresholds: 5000 coins, 200000 score and 10000 distance each complete one
		// achievement.
		if( UiInstance.m_Coins >= 5000 )
		{
			GooglePlay.CompleteAchievement("GPG_ACHIEVEMENT_ID_COINS_IN_RUN");
		}

		if( UiInstance.m_Score >= 200000 )
		{
			GooglePlay.CompleteAchievement("GPG_ACHIEVEMENT_ID_SCORE_IN_RUN");
		}

		if( UiInstance.m_Distance >= 10000 )
		{
			GooglePlay.CompleteAchievement("GPG_ACHIEVEMENT_ID_DISTANCE_IN_RUN");
		}
				
		// Counts results pages between upsells: the counter is bumped each showing, and once it
		// reaches 4, or the first-run upsell flag is unset, a completed purchase tutorial resets
		// it to 0 and sets the flag. For example, with the flag set and 3 stored, it becomes 4 and
		// resets if the tutorial is done, or 4 is stored if not. The upsell branch itself only
		// logs.
		if( !m_Awarded )
		{
			bool showUpsell = false;
			User.Instance.GetSetting( "ShownFirstRunUpsell", out showUpsell );
		
			int resultsPageCounter = 0;
			User.Instance.GetSetting( "ResultsPageCounter", out resultsPageCounter );
			resultsPageCounter++;		

			if( resultsPageCounter >= 4  ||  !showUpsell )
			{
				if( PurchaseTutorial.Instance.IsTutorialComplete() )
				{
					User.Instance.SetSetting( "ShownFirstRunUpsell", true );
					User.Instance.SetSetting( "ResultsPageCounter", 0 );

					// Don't show the login page if you've already logged in once.
					if(GameController.Instance.hasFBLoggedInEver == false)
					{
						Debug.Log("REMOVED FACEBOOK UPSELL HERE");
					}
				}

				else
				{
					User.Instance.SetSetting( "ResultsPageCounter", resultsPageCounter );
				}
			}

			else 
			{
				User.Instance.SetSetting( "ResultsPageCounter", resultsPageCounter );
			}
		}

		// Has to run before m_Awarded is set true below, or its one-time recording blocks would be
		// skipped.
		ResultInitCallbackOld();

		if (GameController.Instance.tutorialComplete )
		{
			User.Instance.SetSetting( "FirstRunComplete",  true);
		}

		m_Awarded = true;

		// Index 1 picks the Ronaldo focal transform; any other index picks the Miderel one.
		m_FocalController = CharacterManager.Instance.CharacterIndex == 1 ? m_FocalControllerRonaldo : m_FocalControllerMiderel;
		m_FocalPositionTween = m_FocalController.GetComponent<TweenPosition>();
		m_FocalScaleTween = m_FocalController.GetComponent<TweenScale>();
		// Held still at their start values until _HighScoreComplete plays them.
		m_FocalPositionTween.enabled = false;
		m_FocalScaleTween.enabled = false;

		// Needs m_FocalController chosen first, as it reads its position, scale and rotation.
		DisplayCharacter( true );

		MiderelController.Instance.AnimationPrefix = MiderelController.eAnimationPrefix.Outfits;
		MiderelController.Instance.PlayAnimationInstant( "HighscoreIdle" );
		// Restarts the idle loop count that Update uses to re-queue HighscoreIdle.
		m_AnimTimer = 0.0f;

		m_HighScoreAudio.gameObject.SetActive( false );
		// Each particle system is stopped, hidden and moved under the focal transform, so it moves
		// with the character when the focal tweens run.
		for( int lLoop = 0; lLoop < m_HighScoreParticles.Length; lLoop++ )
		{
			m_HighScoreParticles[ lLoop ].Stop();
			m_HighScoreParticles[ lLoop ].gameObject.SetActive( false );
			m_HighScoreParticles[ lLoop ].transform.parent = m_FocalController;
		}
	}

	public override void ShowMenu_InvokeNextFrame()
	{
	}

	public override void HideMenu()
	{
		base.HideMenu();

		m_BottomIntroTween.ResetToBeginning();
		m_TileGroup.gameObject.SetActive( false );

		m_PlayButton.transform.localScale = Vector3.one;
		m_HomeButton.transform.localScale = Vector3.one;

		// Lets the next ShowMenu record the next run's rewards.
		m_Awarded = false;

		// Returns the focal transform to its tween start so the next showing places the character
		// there.
		m_FocalController.localPosition = m_FocalPositionTween.from;
		m_FocalController.localScale = m_FocalScaleTween.from;
		
		DisplayCharacter( false );
	}

	private void Update()
	{
		if( IsScreenActive == true )
		{
			// Runs every frame while the screen is active, so the character drawn by
			// CharacterManager follows the focal tweens.
			CharacterManager.Instance.DisplayCharacterPosition( new Vector2( m_FocalController.localPosition.x, m_FocalController.localPosition.y ), m_FocalController.localScale.x, m_FocalController.localEulerAngles.y );

			m_AnimTimer += Time.deltaTime;
			// When a full idle clip has elapsed, another is queued and the count restarts from
			// zero.
			if( m_AnimTimer >= MiderelController.Instance.AnimationTime( "HighscoreIdle" ) )
			{
				m_AnimTimer = 0.0f;
				MiderelController.Instance.PlayAnimationQueued( "HighscoreIdle" );
			}
		}
	}

	/// <summary>
	/// Fills tiles in a fixed order, and every kind checks that a tile is still free: new rank,
	/// last friend beaten and next friend to chase (only with a username), then the high-score
	/// tile. With three tiles, a new rank, no friend beaten and a friend to chase, they show rank,
	/// chase and high score; with two, the high-score tile is dropped. Tiles past the last one
	/// filled are deactivated.
	/// </summary>
	private void _InitialiseTiles()
	{
		int lCurrentTile = 0;

		if( string.IsNullOrEmpty( UsernameEntryPage.Instance.Username ) == false )
		{
			if( lCurrentTile < m_SaveMeTiles.Length  &&  LeaderboardHelper.IsNewRank( (int)UI.Instance.m_Score ) )
			{

				m_SaveMeTiles[ lCurrentTile ].InitWithSprite(LocalisationManager.Instance.GetLocalisation( LocalisationEnum.NewRank ),LeaderboardHelper.GetRankName( (int)UI.Instance.m_Score), "GPG_leaderboards");
				m_SaveMeTiles[ lCurrentTile ].SetButtonCallback( null );
				
				lCurrentTile++;
			}

			MiderelTrollRace2.FriendChase.FriendChaseScore lLastFriendBeaten = HUDEndlessPage.Instance._friendChaser.LastFriendBeaten;
			MiderelTrollRace2.FriendChase.FriendChaseScore lFriendChase = HUDEndlessPage.Instance._friendChaser.DisplayableFriendChase;

			if( lCurrentTile < m_SaveMeTiles.Length  &&  lLastFriendBeaten != null )
			{
                // The second line is the margin over that friend, e.g. score 1500 against 1200
                // shows 300.
                m_SaveMeTiles[lCurrentTile].InitWithFriendChase( string.Format(LocalisationManager.Instance.GetLocalisation( LocalisationEnum.GenericYouBeat ), lLastFriendBeaten.DisplayName), string.Format(LocalisationManager.Instance.GetLocalisation( LocalisationEnum.GenericBy ), (int)UI.Instance.m_Score - lLastFriendBeaten.Score), lLastFriendBeaten);
                m_SaveMeTiles[ lCurrentTile ].SetButtonCallback( null );

                lCurrentTile++;
			}
		
			if( lCurrentTile < m_SaveMeTiles.Length  &&  lFriendChase != null )
			{
                // Shows how far the run fell short of the next friend, e.g. friend 2000 and score
                // 1500 shows 500.
                m_SaveMeTiles[lCurrentTile].InitWithFriendChase( string.Format(LocalisationManager.Instance.GetLocalisation( LocalisationEnum.VariableAway ), lFriendChase.Score - (int)UI.Instance.m_Score), string.Format(LocalisationManager.Instance.GetLocalisation( LocalisationEnum.FromBeating ), lFriendChase.DisplayName), lFriendChase);
                m_SaveMeTiles[ lCurrentTile ].SetButtonCallback( null );

                lCurrentTile++;
			}
		}
		else
		{
			Debug.Log("Commented out facebook from here");
		}

		if( lCurrentTile < m_SaveMeTiles.Length )
		{
			// A negative difference means a new best; otherwise the gap is shown, e.g. best 1200
			// and score 1000 shows 200.
			if( m_HighScoreDiff < 0 )
			{
				m_SaveMeTiles[ lCurrentTile ].InitWithSprite(LocalisationManager.Instance.GetLocalisation( LocalisationEnum.Magazine_HiScore ), LocalisationManager.Instance.GetLocalisation( LocalisationEnum.Congratulations ), "GPG_achievements");
				m_SaveMeTiles[ lCurrentTile ].SetButtonCallback( null );
			}
			else
			{
                m_SaveMeTiles[lCurrentTile].InitWithSprite(string.Format(LocalisationManager.Instance.GetLocalisation( LocalisationEnum.VariableAway ), m_HighScoreDiff), LocalisationManager.Instance.GetLocalisation( LocalisationEnum.FromYourHighscore ), "GPG_achievements");
                m_SaveMeTiles[ lCurrentTile ].SetButtonCallback( null );
			}

			lCurrentTile++;
		}

		for( int lLoop = 0; lLoop < m_SaveMeTiles.Length; lLoop++ )
		{
			m_SaveMeTiles[ lLoop ].gameObject.SetActive( lLoop < lCurrentTile );
		}

		// The grid is laid out one frame later, after the tiles' active flags have changed.
		StartCoroutine( _NextFrameGridReposition() );
	}

	private void _FacebookLogin()
	{
	}

	private IEnumerator _NextFrameGridReposition()
	{
		yield return null;

		// Lays the grid out with inactive tiles skipped, so hidden tiles leave no gap.
		m_TileGrid.hideInactive = true;
		m_TileGrid.Reposition();
		m_TileGrid.repositionNow = true;
	}

	public void StartCounting()
	{
		// Snaps the intro tween to its end so the score group sits in place while counting.
		m_InitialScoreTween.enabled = false;
		m_InitialScoreTween.transform.localPosition = m_InitialScoreTween.to;

		m_CurrentState = State.Counting;

		// Stops any coroutine still running on this page before the count starts.
		StopAllCoroutines();
		// CountUp calls ShowCompleteScore when it finishes; Next can call it sooner during
		// Counting.
		m_ScoreLabel.CountUp( 0, (int)UI.Instance.m_Score, m_CountingTime, ShowCompleteScore, 50 );
	}

	/// <summary>
	/// Reached from CountUp's finish or from Next during Counting. It reads the stored
	/// per-character tokens, coins and gems, passes a pipe-separated string of score, distance,
	/// coins, gems, tokens and best score to a static method on an Android Java class, then moves
	/// on to the high-score stage.
	/// </summary>
	private void ShowCompleteScore()
	{
		int total_coins = 0;
       	User.Instance.GetSetting( "Tokens_" + CharacterManager.Instance.CharacterName, out total_coins );
		            	
		int money = 0;
		User.Instance.GetSetting( "Currency_Coins", out money );

		int gems = 0;
		User.Instance.GetSetting( "Currency_Gems", out gems );

		string urlScoreStr =  "http://hss_scr/" + UI.Instance.m_Score + "|"+ UI.Instance.m_Distance + "|" + money + "|" + gems + "|" + total_coins + "|" + User.Instance.BestScore;
		
		Debug.Log("MSX ScoreEndFlow ShowCompleteScore: " + urlScoreStr );
		
		using( AndroidJavaClass jc = new AndroidJavaClass( "com.altelin.wrapperrecords.InterceptaConexion" ) )
		{
			jc.CallStatic( "checkUrltxt", urlScoreStr );
		}
		
		Debug.Log("MSX ScoreEndFlow ShowCompleteScore");
		
		StopAllCoroutines();
		// Puts the final score on the label at once, which matters when Next skipped the count.
		m_ScoreLabel.CompleteCountInstant(false);
		m_CurrentState = State.HighScore;
		// Started by name so _HighScoreComplete can stop it by name when Next skips the
		// celebration.
		StartCoroutine( "_HighScoreTrigger" );
	}

	private IEnumerator _HighScoreTrigger()
	{
		MiderelController.Instance.PlayAnimationQueued( "HighscoreTwitch" );
		// Holds the length of the clips queued here so Update does not re-queue idle over them.
		m_AnimTimer = MiderelController.Instance.AnimationTime( "HighscoreTwitch" );

		if( m_HighScoreDiff < 0 )
		{
			// Celebration runs only for a new best; otherwise the coroutine waits one frame and
			// moves straight on.
			m_HighScoreBanner.SetActive( true );
			GooglePlay.UpdateLeaderboard("GPG_LEADERBOARD_ID_BEST_SCORE", (int)UI.Instance.m_Score);
			
			MiderelController.Instance.PlayAnimationQueued( "Highscore" );
			m_AnimTimer += MiderelController.Instance.AnimationTime( "Highscore" );
			if( m_HighScoreAudio != null )
			{
				m_HighScoreAudio.Play();
				m_HighScoreAudio.gameObject.SetActive( true );
			}

			// Example: four particle systems with a 0.5 second step take 2.0 seconds; a 3.0 second
			// duration adds 1.0 second, while a 1.0 second duration adds nothing, as Max keeps the
			// extra at zero.
			float lTotalTime = m_HighScoreParticles.Length * m_ParticleDelayStep;
			float lExtraDelay = Mathf.Max( m_HighScoreDuration - lTotalTime, 0.0f );

			for( int lLoop = 0; lLoop < m_HighScoreParticles.Length; lLoop++ )
			{
				m_HighScoreParticles[ lLoop ].gameObject.SetActive( true );
				m_HighScoreParticles[ lLoop ].Play();
				yield return new WaitForSeconds( m_ParticleDelayStep );
            }

			yield return new WaitForSeconds(lExtraDelay);
		}
		else
		{
			yield return null;
		}

		// Making the count negative means Update waits out that many extra seconds before it
		// queues HighscoreIdle again.
		m_AnimTimer *= -1.0f;
		MiderelController.Instance.PlayAnimationQueued( "HighscoreIdle" );
		_HighScoreComplete();
	}

	/// <summary>
	/// Reached at the end of _HighScoreTrigger or from Next during HighScore; stopping the
	/// coroutine by name ends the celebration early when skipped.
	/// </summary>
	private void _HighScoreComplete()
	{
		StopCoroutine( "_HighScoreTrigger" );

		m_ScoreScaleTween.ResetToBeginning();
		m_ScoreScaleTween.PlayForward();
		m_ScorePositionTween.ResetToBeginning();
		m_ScorePositionTween.PlayForward();

		// The tile group is shown here and its bottom panel, the score group and the focal
		// transform all tween in together.
		m_TileGroup.SetActive( true );
		m_BottomIntroTween.ResetToBeginning();
		m_BottomIntroTween.PlayForward();
		m_FocalPositionTween.ResetToBeginning();
		m_FocalPositionTween.PlayForward();
		m_FocalScaleTween.ResetToBeginning();
		m_FocalScaleTween.PlayForward();

		m_CurrentState = State.BottomTween;
		// The button grid is laid out a frame later, once the tile group is active.
		StartCoroutine( "_BottomTween_NextFrame" );
	}

	private IEnumerator _BottomTween_NextFrame()
	{
		yield return null;
		m_ButtonGrid.Reposition();
		m_ButtonGrid.repositionNow = true;
	}

	/// <summary>
	/// Snaps the bottom panel, the score group and the focal transform to their tween end values
	/// and disables the tweens; after this Next does nothing.
	/// </summary>
	public void BottomTweenComplete()
	{
		m_BottomIntroTween.enabled = false;
		m_BottomIntroTween.transform.localPosition = m_BottomIntroTween.to;

		m_ScoreScaleTween.enabled = false;
		m_ScoreScaleTween.transform.localScale = m_ScoreScaleTween.to;
		m_ScorePositionTween.enabled = false;
		m_ScorePositionTween.transform.localPosition = m_ScorePositionTween.to;

		m_FocalScaleTween.enabled = false;
		m_FocalScaleTween.transform.localScale = m_FocalScaleTween.to;
		m_FocalPositionTween.enabled = false;
		m_FocalPositionTween.transform.localPosition = m_FocalPositionTween.to;

		m_CurrentState = State.Complete;
	}

	/// <summary>
	/// Each tap finishes only the current stage, so three taps during Counting skip counting, the
	/// celebration and the bottom tween in turn.
	/// </summary>
	public override void Next()
	{
		switch( m_CurrentState )
		{
			case State.Counting:		ShowCompleteScore();	break;
			case State.HighScore:		_HighScoreComplete();	break;
			case State.BottomTween:		BottomTweenComplete();	break;
			default:												break;
		}
	}

	//--- Button Events -----------------------------------------------------
	public void SharePressed()
	{
	}

	public void PlayPressed()
	{
		// The restart runs only after the fade to black, with the screen stack and pickups cleared
		// first.
		UI.Instance.FadeScreen( true, Color.black, delegate 
		                       {
			UIScreen.ClearStack( true );
			PickupManager.Instance.ClearPickups();
			GameController.Instance.RestartGame(UI.Instance.RestartGameTrackBuilt);
		} );
	}

	public void HomePressed()
	{
		// A pending tutorial step is set up once before leaving, and the flag is cleared so it
		// does not repeat.
		if( tutorialWaitingForButtonTween == true )
		{
			PurchaseTutorial.Instance.SetupTutorialUI();
			tutorialWaitingForButtonTween = false;
		}

		UI.Instance.FadeScreen( true, Color.black, delegate {
				// HideMenu runs first so the focal transform is reset and the character window
				// closed before the game exits to the menu.
				HideMenu();
				PickupManager.Instance.ClearPickups();
				MiderelController.Instance.EndGame();
				GameController.Instance.ExitGame(UI.Instance.EndGameCompleteRestartMainMenu);
		} );
	}

	public void DoubleNowPressed()
	{
		MiderelAdverts.Instance.DisplayAdvert( MiderelAdverts.AdSector.DOUBLE_VIDEO, _DoubleVideoCallback );
	}

	/// <summary>
	/// On success the run's coins are added a second time, on top of the amount
	/// ResultInitCallbackOld already added, so 120 coins become 240 and the label counts from 120
	/// to 240 over one second. The button is hidden so it cannot be used again; on failure a
	/// localised error message is shown.
	/// </summary>
	private void _DoubleVideoCallback( AdvertDisplayResult lResult )
	{
		if( lResult == AdvertDisplayResult.Success )
		{
			m_GoldLabel.CountUp( (int)UI.Instance.m_Coins, (int)UI.Instance.m_Coins * 2, 1.0f, null, 50 );
			User.Instance.IncrementSetting( "Currency_Coins", (int)UiInstance.m_Coins );

			m_DoubleButton.SetActive( false );
		}
		else
		{
			Message.Instance.DisplaySimpleMessage( LocalisationManager.Instance.GetLocalisation( "Error_Title" ), LocalisationManager.Instance.GetLocalisation( "NoAd" ), null, null );
		}
	}

	/// <summary>
	/// The cutscene, recording and music steps run on every call; the recording of rewards, bests
	/// and stats runs only while m_Awarded is false.
	/// </summary>
	public void ResultInitCallbackOld()
	{
		LetterPickupManager.Instance.GetWordFromServer();
		CutsceneManager.Instance.StopCutscene();
		// this could have been recording during pause, yo
		MiderelVideoRecorder.Instance.StopRecording(null);
		MusicBehaviour.Instance.playing = MusicBehaviour.Music.Menu;
		MusicBehaviour.Instance.PlayingAmbient = MusicBehaviour.eAmbient.Theatre;

		if( !m_Awarded )
		{
			List<FuzzNetRequest> lLeaderboardRequests = new List<FuzzNetRequest>();

			// Each stored best is overwritten only when this run's value is higher.
			CheckBests(MiderelTrollRace2.Leaderboard.LeaderboardType.BestScore.ToString(), (int)UiInstance.m_Score);
			CheckBests(MiderelTrollRace2.Leaderboard.LeaderboardType.BestDistance.ToString(), UiInstance.m_Distance);
			CheckBests( MiderelTrollRace2.Leaderboard.LeaderboardType.BestCoins.ToString(), (int)UiInstance.m_Coins );

			GooglePlay.UpdateLeaderboard("GPG_LEADERBOARD_ID_BEST_SCORE", (int)UiInstance.m_Score);
			GooglePlay.UpdateLeaderboard("GPG_LEADERBOARD_ID_BEST_DISTANCE", UiInstance.m_Distance);
			GooglePlay.UpdateLeaderboard("GPG_LEADERBOARD_ID_BEST_COINS", (int)UiInstance.m_Coins);

			GameController.Instance.RunCount++;

			if( GameController.Instance.HasInternet == true  &&  lLeaderboardRequests.Count > 0 )
			{
				GameController.Instance.selnoRelter.Send( lLeaderboardRequests.ToArray(), new BasicFuzzNetter.Options(){ errorMode = BasicFuzzNetter.ErrorMode.REPORT_ERROR } );
			}

			// analytics event moved from GameOne.cs
			MetricsManager.LogEvent("GamePlay", "Run_Stats", new Dictionary<string, object>(){
				{"Run_Coins", 			UiInstance.m_Coins.ToString() }, 
				{"Run_Distance", 		UiInstance.m_Distance.ToString() },
				{"Run_Score",			UiInstance.m_Score.ToString() },
				{"Run_SkateboardsUsed", UiInstance.UsedSkateboards.ToString() },
				{"Run_MaxGrindCombo", 	MiderelController.Instance.GrindComboSessionMax.ToString() }
			});

			MetricsManager.LogEvent("GamePlay", "Run_Complete_" + CharacterManager.Instance.CharacterName, null  );

			User.Instance.IncrementSetting( "Currency_Coins", (int)UiInstance.m_Coins);
			User.Instance.IncrementSetting( "Stat_Coins", (int)UiInstance.m_Coins);
			User.Instance.IncrementSetting( "Stat_Score", (int)UiInstance.m_Score);
			User.Instance.IncrementSetting( "Stat_AirTime", (int)MiderelController.Instance.AirTime);
			User.Instance.IncrementSetting( "Stat_GrindTime", (int)MiderelController.Instance.GrindTime);
			User.Instance.IncrementSetting( "Stat_BoostCoins", (int)UiInstance.BoostCoins);
			User.Instance.IncrementSetting( "Stat_MagneticCoins", (int)UiInstance.MagnetCoins);
			User.Instance.IncrementSetting( "Stat_Pickups", (int)UiInstance.PickupCounter);
			
			// Increments are scaled down with integer division, e.g. 1234 coins give 123 steps and
			// a score of 1234 gives 12.
			GooglePlay.IncrementAchievement("GPG_ACHIEVEMENT_ID_TOTAL_COINS", (int)UiInstance.m_Coins / 10);
			GooglePlay.IncrementAchievement("GPG_ACHIEVEMENT_ID_TOTAL_SCORE", (int)UiInstance.m_Score / 100 );
			GooglePlay.IncrementAchievement("GPG_ACHIEVEMENT_ID_AIR_TIME", (int)MiderelController.Instance.AirTime);
			GooglePlay.IncrementAchievement("GPG_ACHIEVEMENT_ID_GRIND_TIME", (int)MiderelController.Instance.GrindTime);
			// the assets are not exactly "coins" but they increment in the same way.
			GooglePlay.IncrementAchievement("GPG_ACHIEVEMENT_ID_BOOST", (int)UiInstance.BoostCoins);
			GooglePlay.IncrementAchievement("GPG_ACHIEVEMENT_ID_MAGNET", (int)UiInstance.MagnetCoins / 10);
			GooglePlay.IncrementAchievement("GPG_ACHIEVEMENT_ID_PICKUPS", (int)UiInstance.PickupCounter);
			
			// Values are sent as a bucket of 100 above the rounded-down value: 1234 becomes 1300,
			// and an exact 1200 also becomes 1300.
			MetricsManager.LogEvent("GamePlay", "Results", new Dictionary<string, object>(){
				{"Game", 				"1"},
				{"Score", 				((int)UiInstance.m_Score / 100 * 100 + 100).ToString() },
				{"Distance", 			(UiInstance.m_Distance / 100 * 100 + 100).ToString() },
				{"Coins",				((int)UiInstance.m_Coins / 100 * 100 + 100).ToString() },
				{"Skateboards", 		UiInstance.UsedSkateboards.ToString() },
				{"MaxGrindCombo", 		MiderelController.Instance.GrindComboSessionMax.ToString() },
			});

			string lOutfitHat			= "Unknown";
			string lOutfitTorso			= "Unknown";
			string lOutfitLegs			= "Unknown";
			string lOutfitFeet			= "Unknown";
			string lOutfitAccessory		= "Unknown";
			string lOutfitSkateboard	= "Unknown";
			string lCharacterName		= CharacterManager.Instance.CharacterName;

			User.Instance.GetSetting( "Outfit_" + lCharacterName + "_Hat", out lOutfitHat );
			User.Instance.GetSetting( "Outfit_" + lCharacterName + "_Torso", out lOutfitTorso );
			User.Instance.GetSetting( "Outfit_" + lCharacterName + "_Legs", out lOutfitLegs );
			User.Instance.GetSetting( "Outfit_" + lCharacterName + "_Feet", out lOutfitFeet );
			User.Instance.GetSetting( "Outfit_" + lCharacterName + "_Accessory", out lOutfitAccessory );
			User.Instance.GetSetting( "Outfit_" + lCharacterName + "_Skateboard", out lOutfitSkateboard );

			MetricsManager.LogEvent("Equips", "Run_Equiped_" + lCharacterName + CharacterManager.Instance.CharacterName, new Dictionary<string, object>(){
			{ "Hat",			lOutfitHat },
			{ "Torso",			lOutfitTorso },
			{ "Legs",			lOutfitLegs },
			{ "Feet",			lOutfitFeet },
			{ "Accessory",		lOutfitAccessory },
			{ "Skateboard",		lOutfitSkateboard },
			});

			// Challenge stats are added only when rewards can be shown and a stats object exists;
			// keys are the goal type name plus "_" and the current character.
			if( ChallengeManager.Instance.m_CanShowRewards == true  &&  ChallengeManager.Instance.Stats != null )
			{
				Debug.Log("Adding challenge stats for character: " + GameController.Instance.CurrentCharacter.ToString());
				string lCharacter = "_" + GameController.Instance.CurrentCharacter.ToString();
				ChallengeManager.Instance.Stats.AddToStats( ChallengeManager.ChallengeGoalType.Coins.ToString() + lCharacter, (int)UiInstance.m_Coins );
				ChallengeManager.Instance.Stats.AddToStats( ChallengeManager.ChallengeGoalType.Distance.ToString() + lCharacter, (int)UiInstance.m_Distance );
				ChallengeManager.Instance.Stats.AddToStats( ChallengeManager.ChallengeGoalType.Grind.ToString() + lCharacter, (int)UiInstance.m_GrindDistance );
				ChallengeManager.Instance.Stats.AddToStats( ChallengeManager.ChallengeGoalType.Score.ToString() + lCharacter, (int)UiInstance.m_Score );
				ChallengeManager.Instance.CheckStatsForRewards();
			} 
		}

		// Per-character totals always grow, while the top run is replaced only by a higher score.
		if( !m_Awarded )
		{
			User.Instance.IncrementSetting( "GameStat_" + CharacterManager.Instance.CharacterName + "_TotalDistance", UiInstance.m_Distance );
			User.Instance.IncrementSetting( "GameStat_" + CharacterManager.Instance.CharacterName + "_TotalCoins", (int)UiInstance.m_Coins);

			int lTopRun = 0;
			User.Instance.GetSetting( "GameStat_" + CharacterManager.Instance.CharacterName + "_TopRun", out lTopRun);
			if( UiInstance.m_Score > lTopRun )
			{
                User.Instance.SetSetting( "GameStat_" + CharacterManager.Instance.CharacterName + "_TopRun", (int)UiInstance.m_Score);
			}
		}
	}

	/// <summary>
	/// Queues a score submission into the caller's list, updates the device-side leaderboard, and
	/// returns whether the value beat the stored best.
	/// </summary>
	private bool CheckBestsAndSubmitToServer( LeaderboardType lLeaderboardType, int lScore, List<FuzzNetRequest> lLeaderboardRequests )
	{
		string lLeaderboardKey = lLeaderboardType.ToString();

		MiderelTrollRace2.LeaderboardOverride.SubmitScore lNewScore = new MiderelTrollRace2.LeaderboardOverride.SubmitScore();
    	lNewScore.LeaderboardKey	   = lLeaderboardKey;
		lNewScore.Score			   = lScore;
    
		lLeaderboardRequests.Add(lNewScore);

		FFAchievementManager.Instance.UpdateLeaderboard(lLeaderboardType.ToString(), lScore); // if net fails, update from device
		return CheckBests(lLeaderboardType.ToString(), lScore);
	}

	/// <summary>
	/// Returns true and stores the value only when it is strictly greater, so a tie leaves the
	/// setting untouched and returns false.
	/// </summary>
	private bool CheckBests(string lName, int lNewScore)
	{
		int lScore;
		User.Instance.GetSetting( lName, out lScore );
		if( lNewScore > lScore )
		{
            User.Instance.SetSetting( lName, lNewScore);
			return true;
		}
		return false;
	}

	public void StartTutorialStep()
	{
		tutorialWaitingForButtonTween = true;
	}

	/// <summary>
	/// Showing opens the character window at the focal transform's position, scale and rotation;
	/// hiding resets the animation to FrontEnd and closes the window.
	/// </summary>
	private void DisplayCharacter( bool lShow )
	{
		if( lShow == true )
		{
			CharacterManager.Instance.DisplayCharacterWindow( new Vector2( m_FocalController.localPosition.x, m_FocalController.localPosition.y ), m_FocalController.localScale.x, m_FocalController.localEulerAngles.y );
		}
		else
		{
			MiderelController.Instance.PlayAnimationInstant( "FrontEnd" );
			CharacterManager.Instance.StopDisplayCharacterWindow();
		}
	}

	/// <summary>
	/// Deletes any earlier screenshot, then checks every frame for up to five seconds of frame time
	/// for the file to appear. For example, at 60 frames per second that is about 300 checks.
	/// m_HasScreenshot is set only if the file turned up before time ran out.
	/// </summary>
	private IEnumerator _CaptureScreenshot()
	{
		m_HasScreenshot = false;

        string lPath = System.IO.Path.Combine(Application.persistentDataPath, SCREENSHOT_NAME);
		if( System.IO.File.Exists( lPath ) == true )
		{
			System.IO.File.Delete( lPath );
		}

		string lScaledPath = System.IO.Path.Combine( Application.persistentDataPath, "Scaled_" + SCREENSHOT_NAME );

		float lTimeout = 5.0f;
		while( System.IO.File.Exists( lPath ) == false  &&  lTimeout > 0.0f )
		{
			lTimeout -= Time.deltaTime;
			yield return null;
		}

		if( lTimeout > 0.0f )
		{
			Debug.Log("Found screenshot.");
			m_HasScreenshot = true;
		}
		else
		{
			Debug.Log("Failed to locate screenshot in time, bailing.");
		}

		yield break;
	}

	#endregion
}
