/*
 * Lets the player send a mystery box prize to a friend as a gift. Display stores the prize, starts
 * the friend leaderboard fetch if none has started yet, and shows the screen; the response caches
 * the entries and builds one clickable row per friend, leaving out the player's own entry.
 * Clicking a row sends a SendGift request; on success it advances a mission, logs a metric and
 * shows a confirmation message that is handed GiftingComplete. The optional gifting callback
 * receives true when gifting completes and false when the screen is cancelled.
 */
using System.Linq;
using UnityEngine;
using System;
using System.Collections.Generic;

using EvneDor;
using EvneDor.Leaderboards.Standard;

using EvneDor.MiderelTrollRace2.LeaderboardOverride;
using EvneDor.MiderelTrollRace2.Gifting;

using BrivaRo.Metrics;

public class GiftBoxGive : UISingletonScreen<GiftBoxGive>
{
	protected override string m_ScreenName { get { return "GiftBoxGive"; } }

	[HeaderAttribute("Local")]
	public UIGrid GiftGrid;
	public UIScrollView FriendsScrollView;
	public GameObject GiftFriendPrefab;
	public GameObject Loading;
	MysteryBoxPrizeDistribution.MysteryBoxPrize mysteryBoxReward;

	void Start()
	{
	}

	/****
		Friend request functionality
	*/
	static int _friendCount = -1;
	/// <summary>
	/// _friendCount is -1 before any fetch, set to -2 by the FriendCount getter when it starts one,
	/// and set to the number of non-self entries by a successful response. FriendList keeps the
	/// last entries received.
	/// </summary>
	static LeaderboardEntry[] FriendList = null;
	public static int FriendCount
	{
		get 
		{ 
			if (_friendCount == -1)
			{
				GetFriendsList();
				_friendCount = -2;
			}

			return _friendCount; 
		}
	}

	/// <summary>
	/// Set by the caller before Display; it may be null, and both exits check for that.
	/// </summary>
	System.Action<bool>	m_GiftingCallback;

	public void SetGiftingCallback(System.Action<bool> lCallback)
	{
		m_GiftingCallback = lCallback;
	}

	public void Display(MysteryBoxPrizeDistribution.MysteryBoxPrize prize)
	{
		mysteryBoxReward = prize;

		if (_friendCount == -1)
		{
			GetFriendsList();
		}

		ShowMenu();
	}

	/// <summary>
	/// Rebuilds the rows from the cached list without a network call. If a fetch has started but no
	/// list has arrived yet, it does nothing.
	/// </summary>
	public void UpdateFriends()
	{
		if ( _friendCount == -1 )
		{
			GetFriendsList();
		}
		else if ( FriendList != null )
		{
			GenerateFriendsContent( FriendList );
		}
	}

	protected override void BackButton()
	{
		HideMenu();
		if (m_GiftingCallback != null)
		{
			m_GiftingCallback(false);
		}
	}

	public void CancelPressed()
	{
		BackButton();
	}

	/// <summary>
	/// Static so that FriendCount can call it; it finds the screen through the parent of the
	/// "GiftBoxGive" panel. It requests the friend leaderboard for "BestScore" in descending order,
	/// and shows the Loading object until the callback runs. On error the cache is left unchanged,
	/// and the message is shown only in the main menu or Null state.
	/// </summary>
	public static void GetFriendsList()
	{
		UIPanel panel = UI.Instance.GetPanel("GiftBoxGive");
		GiftBoxGive thisPage = panel.gameObject.transform.parent.GetComponent<GiftBoxGive>();

		GetFriendLeaderboard trophyRequest = new GetFriendLeaderboard
		{
			Ascending       = false,
			LeaderboardKey  = "BestScore",
			UserBuffer      = 10000,
			fuzznetRequestCompleteCallback = delegate( FuzzNetRequest lReq ) 
			{
				thisPage.Loading.SetActive( false );
				if ( lReq.fuzznetError != null )
				{
					Debug.LogError( "[GiftBoxGive] Could not get friendslist. Error: " + lReq.fuzznetError.message );
					if (GameController.Instance.state == GameController.State.MainMenu || GameController.Instance.state == GameController.State.Null)
					{
						UISingletonScreen<Message>.Instance.DisplaySimpleMessage(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Error.ToString()), LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Error_Connectivity.ToString()));
					}
				}
				else
				{
					GetLeaderboardResponse response = lReq.fuzznetResponse as GetLeaderboardResponse;

					if (response != null)
					{
						FriendList = response.Entries;
						thisPage.GenerateFriendsContent(response.Entries);
						_friendCount = response.Entries.Count(l => !l.IsMe);
					}
				}               
			}
		};

		thisPage.Loading.SetActive( true );
		// With this option a network failure arrives as fuzznetError, so it takes the same error
		// path as a server error.
		GameController.Instance.selnoRelter.Send( trophyRequest, new BasicFuzzNetter.Options { networkErrorAsFuzzNetError = true } );
	}

	public void GenerateFriendsContent( LeaderboardEntry[] entries )
	{
		// Old rows are destroyed first so that repeated calls do not add duplicates.
		Generic.DestroyChildren( this.GiftGrid.gameObject );
		for ( int i = 0; i < entries.Length; ++i )
		{
			if (!entries[i].IsMe)
			{
				GameObject newFriendRow = GameObject.Instantiate(this.GiftFriendPrefab);
				// The name and the rank text use the index in the full list, so the skipped self
				// entry leaves a gap in the numbering.
				newFriendRow.name = String.Format("GiftEntry_{0}", i);
				Generic.ObjectAttach(newFriendRow.transform, GiftGrid.transform);

				GiftFriendRow component = newFriendRow.GetComponent<GiftFriendRow>();

				ColourData rowstyle = new ColourData();
				if (i % 2 == 0)
				{
					rowstyle = new ColourData();
				}
				else
				{
					rowstyle = new ColourData();
				}

				rowstyle.BgColor = Color.white;
				rowstyle.FgColor = Color.white;

				component.Init(entries[i], (i+1).ToString(), rowstyle.BgColor, rowstyle.FgColor, this);

				// The click handler is bound to GiftTheGift by its name, and the parameter carries
				// this row's entry, so renaming that method breaks the button.
				EventDelegate delegateClick = new EventDelegate(this, "GiftTheGift");

				delegateClick.parameters[0] = new EventDelegate.Parameter(entries[i]);

				component.button.onClick.Add(delegateClick);
			}
		}

		// The grid is repositioned after it is rebuilt, and the scroll view is reset once that is
		// done.
		GiftGrid.onReposition = FriendsScrollView.ResetPosition;
		GiftGrid.repositionNow = true;
	}

	/// <summary>
	/// Sends the prize stored by Display, with its id and quantity, to the chosen friend. Both
	/// outcomes log a "Social"/"Gifting" event that differs in its status value.
	/// </summary>
	public void GiftTheGift(LeaderboardEntry entry)
	{
		SendGift request = new SendGift
		{
			GiftType = mysteryBoxReward.m_Id,
			Quantity = mysteryBoxReward.quantityAwarded,
			TargetIdentifier = entry.User.Identifier,
			fuzznetRequestCompleteCallback = delegate(FuzzNetRequest lReq)
			{
				if (lReq.fuzznetError != null)
				{
					string eventCategory = "Social";
					string eventAction = "Gifting";
					Dictionary<string, object> values = new Dictionary<string, object>();
					values.Add("status", "server_error");
					values.Add("message", lReq.fuzznetError.message);

					MetricsManager.LogEvent(eventCategory, eventAction, values);

					UISingletonScreen<Message>.Instance.DisplaySimpleMessage(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Error.ToString()), LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Error_Connectivity.ToString()));
				}
				else
				{
					MissionManager.Instance.IncrementMissionScore(Mission.EObjectiveType.k_sendGifts, 1);

					string eventCategory = "Social";
					string eventAction = "Gifting";
					Dictionary<string, object> values = new Dictionary<string, object>();
					values.Add("status", "gifted");
					values.Add("gift", mysteryBoxReward.m_Id);
					values.Add("quantity", mysteryBoxReward.quantityAwarded.ToString());

					MetricsManager.LogEvent(eventCategory, eventAction, values);

					// GiftingComplete is handed to the message, so the screen closes and the
					// callback receives true through that message.
					UISingletonScreen<Message>.Instance.DisplaySimpleMessage(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.GiftSent.ToString()), string.Format(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.GiftSentMessage.ToString()), entry.User.DisplayName), GiftingComplete);
				}
			}
		};

		GameController.Instance.selnoRelter.Send(request, new BasicFuzzNetter.Options { networkErrorAsFuzzNetError = true });
	}

	public void GiftingComplete()
	{
		HideMenu();
		if (m_GiftingCallback != null)
		{
			m_GiftingCallback(true);
		}
	}
}
