using System.Collections;
using System.Collections.Generic;
using EvneDor.MiderelTrollRace2.FriendChase;
using EvneDor.MiderelTrollRace2.Leaderboard;
using UnityEngine;

/// <summary>
/// Holds friend scores as a stack whose top is the next one to pass. UpdateProgress pops passed
/// entries and raises show and hide events only on transitions.
/// </summary>
public class FriendChaser
{
	public delegate void PassedFriendDelegate(FriendChaseScore lPassedFriend);
	public delegate void ShouldShowFriendChaseDelegate(FriendChaseScore lNewFriend);
	public delegate void ShouldHideFriendChaseDelegate();

	public event PassedFriendDelegate OnPassedFriend;
	public event ShouldShowFriendChaseDelegate OnShouldShowFriendChase;
	public event ShouldHideFriendChaseDelegate OnShouldHideFriendChase;

	/// <summary>
	/// A trail this large shows the chase at practically any gap.
	/// </summary>
	public const int SCORE_MAXIMUM_TRAIL = 999999999;		///< The maximum distance from a friend's score we can be to activate the friend chase.

	protected LeaderboardType m_LeaderboardType = LeaderboardType.BestScore;						///< The leaderboard type we'll be using to determine how to pass/chase friends.
	protected Stack<FriendChaseScore> m_FriendChaseScores;											///< The list of scores for friends and their friends to chase.
	protected bool m_IsFetchInProgress;																///< Whether we've already sent a request for the next set of friends.
	protected bool m_FriendChaserDisabled;															///< Whether we should disable the friend chaser because of an error.
	protected int m_CurrentValue;																	///< The current score/coins/distance value given to us.
	protected int m_ScoreMaximumTrail = SCORE_MAXIMUM_TRAIL;										///< The current maximum score gap before we display the chase again.
	protected bool m_CurrentlyDisplayingFriendChase;												///< Whether we're currently in the zone where the friend's chase is displayed because their score is close among others.

	private FriendChaseScore m_LastBeaten;															///< The last person who you passed - stored as our current list no longer has it.

	/// <summary>
	/// Friend chaser constructor. This sets up the necessary class fields to its initial state.
	/// </summary>
	public FriendChaser()
	{
		m_FriendChaseScores = new Stack<FriendChaseScore>();														// Create a collection of friend chase entries.
	}

	/// <summary>
	/// Gets the friend chaser that is currently being displayed.
	/// </summary>
	/// <value>The friend chase score row that is currently being displayed or <c>null</c> if none.</value>
	public FriendChaseScore DisplayableFriendChase
	{
		get
		{
			return m_CurrentlyDisplayingFriendChase && m_FriendChaseScores.Count > 0 ? m_FriendChaseScores.Peek() : null;
		}
	}

	/// <summary>
	/// Gets the last person we beat.
	/// </summary>
	/// <value>The last person we beat. This value will be reset when that person is added to the current friend's list.</value>
	public FriendChaseScore LastFriendBeaten
	{
		get
		{
			return m_LastBeaten;
		}
	}

	/// <summary>
	/// Gets the difference between the score of the currently displayable friend chase and our current leaderboard score.
	/// This value will be zero if there is no currently displayable friend chase.
	/// </summary>
	/// <value>The chase score difference.</value>
	public int DisplayableScoreDifference
	{
		get
		{
			// While a chase is displayed, the top score was above the last value given. For
			// example, friend 1200 and current 1000 gives 200.
			return m_CurrentlyDisplayingFriendChase && m_FriendChaseScores.Count > 0 ? m_FriendChaseScores.Peek().Score - m_CurrentValue : 0;
		}
	}

	/// <summary>
	/// Sends a request for the friends who the player OR their own friends almost passed and is about to pass.
	/// </summary>
	/// <param name="lCurrentScore">The current score to attempt to fetch among.</param>
	protected virtual void _FetchNextFriends(int lCurrentScore)
	{
		// Bawl if we're still waiting for a response
		if (m_IsFetchInProgress || m_FriendChaserDisabled)
		{
			return;
		}

		m_IsFetchInProgress = true;
		GetFriendChaseStream getFriendChaseStreamFuzzNet = new GetFriendChaseStream(lCurrentScore, 10);
		// Primary must already be linked, or this throws.
		ConnectivityMonitor.Primary.FuzzNetter.Send(getFriendChaseStreamFuzzNet);
		getFriendChaseStreamFuzzNet.fuzznetRequestCompleteCallback = _OnGetFriendChaseStreamComplete;
	}

	/// <summary>
	/// Raised when the server responds to our request for friend chase scores.
	/// </summary>
	/// <param name="lRequest">The FuzzNet request that was sent.</param>
	protected virtual void _OnGetFriendChaseStreamComplete(EvneDor.FuzzNetRequest lRequest)
	{
		// Any error disables the chaser for good; nothing in this class re-enables it.
		if (lRequest.fuzznetError != null)
		{
			m_FriendChaserDisabled = true;
			m_IsFetchInProgress = false;
			if (OnShouldHideFriendChase != null)
			{
				OnShouldHideFriendChase();
			}
			return;
		}

		GetFriendChaseStreamResponse getFriendChaseStreamResponse = lRequest.fuzznetResponse as GetFriendChaseStreamResponse;

		// The loop below then pushes nothing, but the flags are still reset.
		if (getFriendChaseStreamResponse.FriendChaseScores.Length == 0)
		{
			// We failed to locate anybody! Disable the stream because they probably don't have any friends at all.
			m_FriendChaserDisabled = true;
			if (OnShouldHideFriendChase != null)
			{
				OnShouldHideFriendChase();
			}
		}

		if (m_FriendChaseScores.Count > 0)
		{
			Debug.LogError("[FriendChaser] m_FriendChaseScores must be empty before filling from server.");
		}
		// Pushing in response order leaves the last element on top. For the top to be the nearest
		// friend, the response must list the nearest score last.
		for (int i = 0; i < getFriendChaseStreamResponse.FriendChaseScores.Length; ++i)
		{
			m_FriendChaseScores.Push(getFriendChaseStreamResponse.FriendChaseScores[i]);
		}

		// A fresh list supersedes the last beaten friend.
		m_LastBeaten = null;
		m_IsFetchInProgress = false;
	}

	/// <summary>
	/// Updates the progress of the chaser.
	/// </summary>
	/// <param name="lScore">The current player score.</param>
	/// <param name="lCoins">The current player coins.</param>
	/// <param name="lDistance">The current player distance.</param>
	public void UpdateProgress(int lScore, int lCoins, int lDistance)
	{
		if (m_FriendChaserDisabled)
		{
			return;
		}

		// Any other leaderboard type leaves m_CurrentValue unchanged.
		switch (m_LeaderboardType)
		{
			case LeaderboardType.BestScore:
				m_CurrentValue = lScore;
				break;
			case LeaderboardType.BestCoins:
				m_CurrentValue = lCoins;
				break;
			case LeaderboardType.BestDistance:
				m_CurrentValue = lDistance;
				break;
		}

		// Grab the next friend chaser we have now.
		FriendChaseScore nextFriendChaser = m_FriendChaseScores.Count > 0 ? m_FriendChaseScores.Peek() : null;

		// With an empty stack this runs every call. The fetch is a no-op while one is in progress
		// or the chaser is disabled.
		if (nextFriendChaser == null)
		{
			// We passed all our friends! Request the next round of friends.
			m_CurrentlyDisplayingFriendChase = false;
			_FetchNextFriends(m_CurrentValue);
			if (OnShouldHideFriendChase != null)
			{
				OnShouldHideFriendChase();
			}
			return;
		}

		// If we have passed a friend then we should bawl out of the list, and see who's next.
		if (m_CurrentValue >= nextFriendChaser.Score)
		{
			m_LastBeaten = m_FriendChaseScores.Pop();
			if (OnPassedFriend != null)
			{
				OnPassedFriend(nextFriendChaser);
			}
			m_CurrentlyDisplayingFriendChase = false;
			if (OnShouldHideFriendChase != null)
			{
				OnShouldHideFriendChase();
			}
		}
		// If we can see the current friend, we need to do the chase animation
		else if (m_CurrentValue > nextFriendChaser.Score - m_ScoreMaximumTrail)
		{
			// If we're not chasing it from before we're going to animate it in
			if (m_CurrentlyDisplayingFriendChase == false && OnShouldShowFriendChase != null)
			{
				OnShouldShowFriendChase(nextFriendChaser);
			}
			m_CurrentlyDisplayingFriendChase = true;
		}
		// Otherwise we need to make sure we hide the chase panel
		else
		{
			if (m_CurrentlyDisplayingFriendChase == true && OnShouldHideFriendChase != null)
			{
				OnShouldHideFriendChase();
			}
			m_CurrentlyDisplayingFriendChase = false;
		}
	}

}
