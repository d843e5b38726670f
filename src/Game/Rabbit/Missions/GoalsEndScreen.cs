using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class GoalsEndScreen : EndFlowPage<GoalsEndScreen>
{
	// STATE 
	private enum State { Intro, ProcessMissions, Complete }
	
	
	// PROPERTIES
	protected override string m_ScreenName { get { return "GoalsEndFlowInner"; } }
	public override void ShowMenu()
	{
		base.ShowMenu();
		
		// Stored so a level rise can be detected as each mission is posted.
		m_PrevLevel = MissionManager.Instance.CurrentLevel;
		
		// Get the segmented progress for displaying progress.
		m_SegmentProgress = GetComponentInChildren<VariableSegmentedProgress>();
		
		// Hide the active mission image which slides in when the level progress bar is complete
		m_ActiveMissionsTween.gameObject.SetActive( false );
		
		// Get the completed missions.
		m_CompletedMissions = MissionManager.Instance.GetCompletedLastRun( );
		if( m_CompletedMissions != null && m_CompletedMissions.Count > 0 )
		{
			// Rename any duplicate missions to avoid the "still showing/renamed" issues
			for( int i=0; i < m_CompletedMissions.Count; i++ )
			{
				var m = m_CompletedMissions[ i ];
				// Appends the list index so every name is distinct, e.g. two missions named "A"
				// become "A_0" and "A_1".
				m.m_Name = m.m_Name + "_" + i;
			}

			// Display a list of the completed missions.
			var cardDisplay = m_CompletedDisplay;
			int displayCount = Mathf.Min( m_CompletedMissions.Count, 8 ); // Display the 8 completed at a time.
			cardDisplay.SetVisibleLimit( displayCount );
			
			// Adjust the displayed position to fit
			var slideTween = cardDisplay.GetComponent<TweenPosition>();
			var f = slideTween.from;
			// Both from.y and to.y get the same value, so the slide only moves in x and z. With 8
			// cards at a Spacing of 40, y is 160.
			f.y = ( displayCount * cardDisplay.Spacing ) * 0.5f;
			slideTween.from = f;
			
			var t = slideTween.to;
			t.y = ( displayCount * cardDisplay.Spacing ) * 0.5f;
			slideTween.to = t;
			
			// Display the header text
			cardDisplay.gameObject.SetActive( true );
			
			
			// Start showing the cards and play the tween
			cardDisplay.OnCardSlideComplete -= _CardSlideComplete;
			cardDisplay.OnCardSlideComplete += _CardSlideComplete;
			cardDisplay.Init( m_CompletedMissions.ToArray( ), false, true );
			
			
		}
		
		// No expectation that the card will slide yet!
		m_ExpectingCardSlideEvent = false;
		
		// Start our exec!
		m_State = State.Intro;
	}
	
	
	public override void ShowMenu_InvokeNextFrame()
	{
		base.ShowMenu_InvokeNextFrame( );
		
		if( m_CompletedMissions != null && m_CompletedMissions.Count > 0 )
		{
			// Stop any movement of our UI menu
			m_ActiveMissionsTween.enabled = false;
			m_ActiveMissionsTween.ResetToBeginning( );
			
			// Play the tween for the smaller tween!
			var cardTween = m_CompletedDisplay.GetComponent<TweenPosition>( );
			cardTween.enabled = true;
			cardTween.ResetToBeginning( );
			cardTween.PlayForward( );
		}
		else
		{
			// With no completed missions the screen goes straight to Complete and slides in the
			// active missions.
			_ProcessingComplete( );
		}
	}
	
	
	public override void HideMenu()
	{
		base.HideMenu();
		
		// Clear up the display
		Generic.DestroyChildren( m_CompletedDisplay.transform );
		
		// Clear up any animated points
		Generic.DestroyChildren( m_AnimatedBallContainer );
		
		// Clear up the missions provided
		m_CompletedMissions = null;
		
		// Drop out any reference to the ball/card
		m_ActivePointBall = null;
		m_PointTweeningCard = null; 
	}
	public override bool NeedToShow()
	{
		// Tell the MenuNavigator if we need to show - we do if there are completed missions
		return MissionManager.Instance.GetCompletedLastRun( ).Count > 0;
	}
	
	public void IntroComplete( )
	{
		// Shut off the tween to stop the timeline messing it up when the end flow skips through it
		var cardTween = m_CompletedDisplay.GetComponent<TweenPosition>( );
		cardTween.enabled = false;
		// Snaps to the end pose so skipping lands in the same place the tween would have.
		cardTween.transform.localPosition = cardTween.to;
		
		StartCoroutine( _StartProcessing( ) );
	}
	 private IEnumerator _StartProcessing( )
	{
		// Only the first call leaves Intro, so processing starts once even if both the timeline
		// and a skip call IntroComplete.
		if( m_State == State.Intro )
		{
			m_State = State.ProcessMissions;
			// Short pause between the intro settling and the first ball leaving the card.
			yield return new WaitForSeconds( 0.25f );
			ProcessNext( );
		}
		else
		{
			yield return null;
		}
	}
	
	public void ProcessNext( )
	{
		// Tell the points counter that we're ready to enumerate from zero!
		m_PointCounter = 0;
		
		// Get the next card ( excluding the mystery package which should be auto reward)
		if( m_CompletedMissions != null && m_CompletedMissions.Count > 0 )
		{
			// Store off our card
			m_PointTweeningCard = m_CompletedDisplay.TopCard;
			
			if( m_PointTweeningCard == null )
			{
				DebugLog( "ERROR Completed mission exist but we have no cards on display." );
				_ProcessingComplete( );
				return;
			}
			
			// Start animating points out
			_AnimatePoint( );
		}
		else
		{
			_ProcessingComplete( );
			return;
		}
	}
	
	private void _AnimatePoint( )
	{
		DebugLog( "_AnimatePoint" );
		if( m_State == State.Complete )
		{
			return;
		}
		
		// Check if we have any points to play with.
		m_ActivePointBall = m_PointTweeningCard.GetPointBall( );
		if( m_ActivePointBall == null )
		{
			Debug.Log("Has ball? "+( m_ActivePointBall != null )+"  counter = "+m_PointCounter+"    MisisonPoints = "+ m_PointTweeningCard.MissionData.GetPoints( ) );
			return;
		}
		
		// Move the ball to the animation container
		m_ActivePointBall.transform.parent = m_AnimatedBallContainer.transform;
		Generic.ForceLayer( m_ActivePointBall, LayerMask.NameToLayer( "UIFore" ) );

		// Hack alert, forcing the panel to update these ways
		m_ActivePointBall.transform.GetChild( 0 ).GetComponent<UISprite>( ).ParentHasChanged( );
		
		// Tween the ball to its next location
		var targetPoint = m_AnimatedBallContainer.transform.InverseTransformPoint( m_SegmentProgress.GetNextSegmentWorldLocation( ) );
		m_ActivePointBall.GetComponent<MissionPointBall>( ).TweenPoint( targetPoint, new EventDelegate( _PointAnimationComplete ) );
		
		// Track how many tweens we've played - used for detecting complete?
		m_PointCounter++;
		// Score is raised per ball. Gems do not add score, which is why the counter is compared
		// against points+1 later.
		MissionManager.Instance.IncreaseMissionScore( 1 );
	}
	
	private void _AnimateGem( GameObject lGem )
	{
		if( m_State == State.Complete )
		{
			return;
		}
		
		// Check if we have any points to play with.
		m_ActivePointBall = lGem;

		// Move the ball to the animation container
		m_ActivePointBall.transform.parent = m_AnimatedBallContainer.transform;
		Generic.ForceLayer( m_ActivePointBall, LayerMask.NameToLayer( "UIFore" ) );
		
		// Hack alert, forcing the panel to update these ways
		m_ActivePointBall.transform.GetChild( 0 ).GetComponent<UISprite>( ).ParentHasChanged( );
		
		// Tween the ball to its next location
		var targetPoint = m_AnimatedBallContainer.transform.InverseTransformPoint( m_GemContainer.transform.position );
		// The gem tweens to the gem container rather than the progress bar, and reuses the same
		// completion handler.
		m_ActivePointBall.GetComponent<MissionPointBall>( ).TweenPoint( targetPoint, new EventDelegate( _PointAnimationComplete ) );
		
		// Track how many tweens we've played - used for detecting complete?
		m_PointCounter++;
	}
	
	private void _PointAnimationComplete( )
	{
		DebugLog( "_PointAnimationComplete" );
		if( m_State == State.Complete )
		{
			return;
		}
		
		// Clear up the point ball we showed 
		GameObject.Destroy( m_ActivePointBall );
		
		// Increase the progress
		m_MissionPage.RefreshLevel( false );
		
		// Check if we've completed the mission.
		var lMission = m_CompletedMissions[ 0 ];
		if( m_PointCounter >= lMission.GetPoints( ) )
		{
			// Mission done!
			DebugLog( "We're done with points." );
			GameObject lGem = null;
			
			// If we're done with points we pop the card, if we're also done with coloured gems, we 
			// animate the diamond
			if( m_PointCounter == ( lMission.GetPoints( ) + 1 ) ) 
			{
				MissionManager.Instance.AwardBonus( lMission );
				m_GemAudio.Play( );
				
				// Pop the fireworks effect!
				m_GemEffect.SetActive( false );
				m_GemEffect.SetActive( true );
			}
			else if( m_PointCounter == lMission.GetPoints( ) )
			{
				// Get the mission's gem for tweening
				lGem = m_PointTweeningCard.GetGem( );
			}
			
			// When GetGem returns no gem at the points count, the card is popped straight away and
			// no bonus is awarded on this path.
			if( lGem != null )
			{
				_AnimateGem( lGem );
			}
			else
			{	
				DebugLog( "Popping mission." );
				
				// Tell the system to prepare for the mission card removal...
				m_CompletedDisplay.OnCardSlideComplete -= _CardSlideComplete;
				m_CompletedDisplay.OnCardSlideComplete += _CardSlideComplete;
				// Set before PopTop so the slide event from this pop is acted on.
				// _CardSlideComplete ignores slide events while this is false, including those
				// raised by the initial Init.
				m_ExpectingCardSlideEvent = true;
				
				// Tween the display into nothingness!
				m_CompletedDisplay.PopTop( );	
				
				// Pop the card in play - once complete, the MissionCardDisplay picks the next card
				// and we re-start the process
				m_CompletedMissions.RemoveAt( 0 );
				MissionManager.Instance.PostGameComplete( lMission );
				m_PointCounter = 0;
				
				if( MissionManager.Instance.CurrentLevel > m_PrevLevel )
				{
					m_PrevLevel = MissionManager.Instance.CurrentLevel;
				}
				
				// If the last card has been removed, we cannot wait for the card removal event
				if( m_CompletedMissions.Count == 0 )
				{
					DebugLog( "We're done with missions to!" );
					ProcessNext( );
				}
			}
		}
		else
		{
			// Hit the next
			_AnimatePoint( );
		}	
	}
	
	private void _CardSlideComplete( )
	{
		DebugLog( "_CardSlideComplete" );
		if( m_State == State.Complete || m_ExpectingCardSlideEvent == false )
		{
			return;
		}
		
		// Stop expecting the event...
		m_ExpectingCardSlideEvent = false;
		
		ProcessNext( );	
	}
	
	private void _ProcessingComplete( )
	{
		// Guard makes completion run once. Every later callback also checks for Complete and
		// stops.
		if( m_State == State.Complete )
		{
			return;
		}
		
		if( m_CompletedMissions != null && m_CompletedMissions.Count > 0 )
		{
			for( int i=0; i < m_CompletedMissions.Count; i++ )
			{
				if( m_CompletedMissions[i] != null )
				{
					MissionManager.Instance.PostGameComplete( m_CompletedMissions[i] );
					MissionManager.Instance.AwardBonus( m_CompletedMissions[i] );
					// Only points not yet animated are added, since each ball already added one.
					// With 5 points and the counter at 2, 3 are added. After the gem the counter
					// is points+1, so Min caps it and nothing is added. The counter is then
					// zeroed, so later missions get their full points.
					MissionManager.Instance.IncreaseMissionScore( m_CompletedMissions[i].GetPoints( ) - Mathf.Min( m_PointCounter, m_CompletedMissions[i].GetPoints( ) ) );
					m_PointCounter = 0;
					m_MissionPage.RefreshLevel( false );
				}
			}
			
			// Clear the mission list
			Generic.DestroyChildren( m_CompletedDisplay.transform );
			
			// Clear any stray point animations
			Generic.DestroyChildren( m_AnimatedBallContainer );
			
			// Refresh the missions so that the points are restarted if the levels completed
			m_MissionPage.RefreshLevel( false );
			
			m_CompletedMissions.Clear( );
		}
		
		
		m_CompletedDisplay.gameObject.SetActive( false );
		
		m_ActiveMissionsTween.gameObject.SetActive( true );
		m_ActiveMissionsTween.PlayForward( );
		
		m_State = State.Complete;
	}
	
	
	/// <summary>
	/// Each press advances one stage: Intro starts processing, ProcessMissions settles all
	/// remaining missions at once, and Complete leaves the screen.
	/// </summary>
	public override void Next( )
	{
		DebugLog( "Next called (skip screen clicked) current state = "+ m_State.ToString( ) );
		switch( m_State )
		{
			case State.Intro:
				IntroComplete( );
				break;
				
			case State.ProcessMissions:
				_ProcessingComplete( );
				break;
				
			case State.Complete:
				DebugLog( "Clearing up remaining missions." );
				MissionManager.Instance.ClearSessionList( );
				MissionManager.Instance.ResetSessionProgress( );
				
				DebugLog( "Calling base next." );
				// This must happen last otherwise the UI can be blocked
				base.Next( ); 
				
				// Check if we need a mystery box!
				if( MiderelController.Instance.MysteryBoxesCollected > 0 && !UIScreen.IsScreenInStack( UISingletonScreen< MysteryBoxRewardsPage >.Instance ) )
				{
					DebugLog( "Mysterybox required, inserting into flow." );
					UISingletonScreen< MysteryBoxRewardsPage >.Instance.ShowMenu();
				}
				
				break;
		}
	}
	
	
	public static void DebugLog( string lMessage )
	{
		Debug.Log( string.Format( "[GoalsEndFlow]{0}", lMessage ) );
	}
	// VARIABLES
	private State m_State;
	[SerializeField]
	private MissionsPage m_MissionPage;
	
	// Active mission slide in tween
	[SerializeField]
	private TweenPosition m_ActiveMissionsTween;
	
	// Completed Card display
	[SerializeField]
	private MissionGroupDisplay m_CompletedDisplay;
	
	// Point ball animation
	[SerializeField]
	private GameObject m_AnimatedBallContainer; // Provide a container for all animated objexts
	
	// Gem animation
	[SerializeField]
	private DiamondContainer m_GemContainer;
	
	[SerializeField]
	private AudioSource m_GemAudio;
	
	// Fireworks FX for gems!
	[SerializeField]
	private GameObject m_GemEffect;
	
	// State tracking
	private List<Mission> m_CompletedMissions;
	private int m_PrevLevel;
	private bool m_ExpectingCardSlideEvent = false;
	
	// Progression
	private int m_PointCounter = 0;
	private MissionCard m_PointTweeningCard;
	private GameObject m_ActivePointBall;
	
	private VariableSegmentedProgress m_SegmentProgress;
}
