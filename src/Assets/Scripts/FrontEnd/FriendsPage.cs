/*
 * A friends leaderboard page. On connect it fetches friends' scores, then their run counts, and
 * builds one tile per score row, pairing each score with the run-count entry of the same user
 * identifier. If either fetch yields null, a refreshing error is shown instead. Each tile gets
 * Collect and Poke delegates bound to its run-count entry. OnPoke sends a poke request and records
 * when it happened. OnCollect sends a collect request and, on success, pays coins and zeroes the
 * tile's count.
 */
using UnityEngine;
using System;
using EvneDor;
using System.Collections.Generic;

public class FriendsPage : SocialPageBase 
{
	/// <summary>
	/// Colours for other players' rows; m_MeRowColour is used instead for the row whose entry has
	/// IsMe set.
	/// </summary>
	[Header("-= Colours =-")]
	[SerializeField]
	protected ColourData m_RowColour = new ColourData()
	{
		BgColor = new Color(0.77f,0.77f,0.77f,1),
		FgColor = new Color(1f,1f,1f,1)
	};
	[SerializeField]
	protected ColourData m_MeRowColour = new ColourData()
	{
		BgColor = new Color(0.33f,0.41f,0.80f,1),
		FgColor = new Color(1f,1f,1f,1)
	};

	/// <summary>
	/// Distance the grid is moved down after it is repositioned.
	/// </summary>
	[SerializeField] private float m_RepositionOffset;
	#region -= Overrides =-
	protected override void OnConnected ()
	{
		base.OnConnected ();
		// The run-count request is nested so it only starts once scores have arrived, and tiles
		// are built only when both arrays are non-null.
		LeaderboardHelper.GetFriendsLeaderboard(true, delegate(EvneDor.Leaderboards.Standard.LeaderboardEntry[] lScores) {
			if(lScores == null)
			{
				_DisplayError(SingletonMonoBehaviour< LocalisationManager >.Instance.GetLocalisation(LocalisationEnum.Error_LeaderboardRefreshing));
				return;
			}

			LeaderboardHelper.GetFriendsRunCounts(delegate(EvneDor.MiderelTrollRace2.LeaderboardOverride.FriendRunCounter[] lRuns) {
				if( lRuns == null)
				{
					_DisplayError(SingletonMonoBehaviour< LocalisationManager >.Instance.GetLocalisation(LocalisationEnum.Error_LeaderboardRefreshing));
					return;
				}
			
				_GenerateFriendsLeaderboardContent (lScores, lRuns);
			});
		});

	}
	
	#endregion
	
	void _GenerateFriendsLeaderboardContent(EvneDor.Leaderboards.Standard.LeaderboardEntry[] lScores, EvneDor.MiderelTrollRace2.LeaderboardOverride.FriendRunCounter[] lRunCounts)
	{
		// Old tiles are removed first, so reconnecting replaces the rows instead of adding to
		// them.
		Generic.DestroyChildren (m_FFGrid.transform);

		for (int i=0; i<lScores.Length; i++) {
			EvneDor.Leaderboards.Standard.LeaderboardEntry lEntry = lScores[i];
			GameObject lUITile = (GameObject)GameObject.Instantiate (m_ListTemplate);
			lUITile.name = string.Format ("LBEntry_{0}", i);
			Generic.ObjectAttach (lUITile.transform, m_FFGrid.transform);

			EvneDor.MiderelTrollRace2.LeaderboardOverride.FriendRunCounter lRunCountEntry = null;
			// Linear search that takes the first run-count entry with the same identifier; with no
			// match the entry stays null, giving a count of 0 and no Poke delegate.
			for (int j=0; j<lRunCounts.Length; j++) {
				if( lRunCounts[j].User.Identifier.Equals( lScores[i].User.Identifier))
				{
					lRunCountEntry =lRunCounts[j];
					break;
				}
			}

			RunCountLeaderboardTile lTileScript = lUITile.GetComponent<RunCountLeaderboardTile>();
			// EventDelegate binds to the method by name, and parameter slot 0 carries the
			// run-count entry that the handler receives on click.
			EventDelegate lCollectDel = new EventDelegate(this, "OnCollect");
			lCollectDel.parameters[0].value = lRunCountEntry;
			EventDelegate lPokeDel = new EventDelegate(this, "OnPoke");
			lPokeDel.parameters[0].value = lRunCountEntry;

			// Only the Poke delegate is dropped when the entry or its user identifier is missing;
			// the Collect delegate is still passed.
			if( lRunCountEntry == null || lRunCountEntry.User == null || string.IsNullOrEmpty(lRunCountEntry.User.Identifier))
			{
				// Should never really get here
				lPokeDel = null;
			}

			ColourData lData = lEntry.IsMe ? m_MeRowColour : m_RowColour;
			// Rank is the row index plus one, so the first score shows as 1.
			lTileScript.Init (lEntry,
			                  (lRunCountEntry == null)? 0: lRunCountEntry.Count,
			                  i + 1,
			                  lData.BgColor,
			                  lData.FgColor,
			                  lCollectDel,
			                  lPokeDel,
			                  this);
		}

		// The drag control is only switched on here when at least one row exists; an empty result
		// leaves it as it was.
		if (lScores.Length > 0)
			m_DragControll.SetActive (true);

		// Repo the grid but hide it behind the title bar.
		m_ItemTable.Reposition();
		m_FFGrid.ResetPosition();

		// The offset is applied after ResetPosition so that the reset does not undo it.
		m_FFGrid.transform.localPosition -= Vector3.up * m_RepositionOffset;
		
		// Hide the loading indicator.
		m_LoadingIndicator.SetActive(false);

		SingletonMonoBehaviour<BadgeManager>.Instance.RefreshBadgesForScreen(GetComponent<UIPanel>());
	}

	public void OnPoke(EvneDor.MiderelTrollRace2.LeaderboardOverride.FriendRunCounter lFriendRunCounter)
	{
		string lUserIdentifier = lFriendRunCounter.User.Identifier;
		string lPlayerFacebookName;
		SingletonMonoBehaviour<User>.Instance.GetSetting("FacebookName", out lPlayerFacebookName);
		string lMessage = string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("PokeMessage"), lPlayerFacebookName);
		
		EvneDor.MiderelTrollRace2.FriendInteraction.PokeFriend lPokeReq = new EvneDor.MiderelTrollRace2.FriendInteraction.PokeFriend(lUserIdentifier)
		{
			fuzznetRequestCompleteCallback = delegate(FuzzNetRequest lReq) {
				// A null response or a network access error counts as failure: an error is logged,
				// a failure metric is sent, and mission progress is skipped.
				if (lReq.fuzznetResponse == null || lReq.fuzznetError is EvneDor.FuzznetNetworkAccessError)
				{
					Debug.LogError("Could not poke friend. " + lReq.fuzznetError.message);
					BrivaRo.Metrics.MetricsManager.LogEvent("Social", "PokeFriendFailed", new System.Collections.Generic.Dictionary<string, object>()
				                                  {
						{"Error Message",       lReq.fuzznetError.message},
				                                  });
					return;
				}
				SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore (Mission.EObjectiveType.k_pokeFriends, 1);
				
				BrivaRo.Metrics.MetricsManager.LogEvent("Social", "PokeFriend",null);
			}
		};
		GameController.Instance.selnoRelter.Send(lPokeReq, new EvneDor.BasicFuzzNetter.Options()
		                                        {
			networkErrorAsFuzzNetError = true
		});

		// The poke time is saved under LastPoke-<identifier> right after sending, before the
		// result is known, as milliseconds since the Unix epoch (00:00:10 UTC on 1 Jan 1970 would
		// be stored as 10000).
		SingletonMonoBehaviour<User>.Instance.SetSetting(
			string.Format("LastPoke-{0}", lUserIdentifier),
			(long)(FuzzNetTime.UtcNow - new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc)).TotalMilliseconds);

		// UIButton.current is the clicked button; clearing its handlers and hiding it stops the
		// same friend from being poked twice from this tile.
		UIButton.current.onClick.Clear ();
		UIButton.current.gameObject.SetActive (false);
	}

	void OnCollect (EvneDor.MiderelTrollRace2.LeaderboardOverride.FriendRunCounter lFriendRunCounter)
	{
		// The clicked button is captured now because the completion callback runs later, outside
		// the click.
		UIButton lCollectButton = UIButton.current;

		EvneDor.MiderelTrollRace2.LeaderboardOverride.CollectFriendRaceCount lCollectReq = new EvneDor.MiderelTrollRace2.LeaderboardOverride.CollectFriendRaceCount ();
		lCollectReq.Identifiers = new string[] { lFriendRunCounter.User.Identifier};
		lCollectReq.fuzznetRequestCompleteCallback = delegate(FuzzNetRequest lReq) {
			// Any request error skips the payout and leaves the tile unchanged.
			if (lReq.fuzznetError != null) {
				MoonBug.LogWarning("[Leaderboards]Error collecting from friend: " + lReq.fuzznetError.message);
				return;
			}

			// The payout is a fixed 250 coins per collect, whatever Count held; the count is then
			// zeroed both in the entry and in the tile display.
			int lAmount = 250;
			lFriendRunCounter.Count = 0;
		
			SingletonMonoBehaviour< User >.Instance.IncrementSetting("Currency_Coins", lAmount);
			SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore(Mission.EObjectiveType.k_collectFriendCoins, 1);

			lCollectButton.GetComponentInParent<RunCountLeaderboardTile>().RefreshUI(0);
		};
		GameController.Instance.selnoRelter.Send(lCollectReq, new EvneDor.BasicFuzzNetter.Options()
		                                        {
			networkErrorAsFuzzNetError = true
		});
	}
}
