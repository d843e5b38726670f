/*
 * Sends leaderboard requests through the GameController singleton's selnoRelter and hands each
 * reply to a caller-supplied callback. AggregateLeaderboardsForType merges entries from the game
 * server and from the Unity Social platform, and passes them on only after both sources have
 * reported. Replies can be sorted into descending order in place with two bubble sorts.
 * RequestServerRanksList stores the rank bracket thresholds and the player's last server score in
 * static fields. IsNewRank and GetScoreToNextRank read those fields, so they return false and -1
 * until that request has succeeded.
 */
using UnityEngine;
using System.Collections.Generic;
using EvneDor;
using EvneDor.MiderelTrollRace2.EventChallengeLeaderboards;
using EvneDor.Leaderboards;
using EvneDor.Leaderboards.Ranked;
using EvneDor.Leaderboards.Standard;
using UnityEngine.SocialPlatforms;
using Leaderboard = EvneDor.MiderelTrollRace2.Leaderboard;
using EvneDor.MiderelTrollRace2.LeaderboardOverride;

/// <summary>
/// Fetches and sorts leaderboard data from the game server and the social platform,
/// and keeps track of the server's rank brackets.
/// </summary>
public class LeaderboardHelper
{
  /// <summary>
  /// Rank thresholds, lowest first, as the server sent them. The field is null until
  /// RequestServerRanksList succeeds, and each successful reply replaces it. _GetRankIndex only
  /// works if the thresholds are ascending.
  /// </summary>
  private static int[] m_RankBracketsAscending = null;
  /// <summary>
  /// The player's score as last reported by the server. It stays -1 until a ranks reply arrives,
  /// and it acts as the floor for the rank calculations below.
  /// </summary>
  private static int m_PrevServerScore = -1;

  public delegate void ChallengeLeaderboardDelegate(GetChallengeLeaderboardResponse lResults, FuzzNetError lError = null);
  public delegate void LeaderboardContentGenerationDelegate(LeaderboardEntry[] Entries, Leaderboard.LeaderboardType lLeaderboardType);

  public enum LeaderboardScope
  {
    Friends,
    Global,
    Regional
  };

    public const int MaxRunCount = 50;

    /// <summary>
    /// Get the top ? times of all Miderel Trolls for the specified challenge
    /// </summary>
    /// <param name="lChallengeID"></param>
    /// <param name="lCallback"></param>
    /// <param name="lBufferSize"></param>
    public static void GetLeaderboardForChallenge(int lChallengeID, ChallengeLeaderboardDelegate lCallback, int lBufferSize)
    {
      // The caller's buffer size goes straight into the request's UserBuffer.
      GetChallengeLeaderboard task = new GetChallengeLeaderboard()
      {
        ChallengeId = lChallengeID,
        UserBuffer = lBufferSize
      };

      // The callback runs on both success and error. The response is cast with `as`, so the
      // callback gets null if the reply is missing or of another type.
      task.fuzznetRequestCompleteCallback = delegate (FuzzNetRequest lReq)
      {
        if (lReq.fuzznetError != null)
        {
          Debug.Log("[Leaderboards]Error getting Challenge leaderboards: " + lReq.fuzznetError.message);
        }
        lCallback(lReq.fuzznetResponse as GetChallengeLeaderboardResponse, lReq.fuzznetError);
      };


      // The completion callback is attached before Send, so it is in place however soon the
      // request completes.
      SingletonMonoBehaviour<GameController>.Instance.selnoRelter.Send(task);
    }

    /// <summary>
    /// Gathers leaderboard entries from FuzzNet and the Social Plugin, and hands them
    /// to the content generator once both sources have answered.
    /// </summary>
    public static void AggregateLeaderboardsForType(LeaderboardScope lLeaderboardScope, Leaderboard.LeaderboardType lLeaderboardType, LeaderboardContentGenerationDelegate lGenerateLeaderboardContent, int friendBufferSize)
    {
      // The two flags and the shared list are captured by every closure below. Each source adds
      // its entries, clears its own flag, then calls lOnAllLeaderboardSourcesReady.
      bool lWaitingForFuzzNetLeaderboard = true;
      bool lWaitingForSocialLeaderboard = true;
      List<LeaderboardEntry> lLeaderboardEntries = new List<LeaderboardEntry>();

      // Only the call that finds both flags cleared builds the display. For example, if the server
      // answers first, the social flag is still set and the call returns; the later social answer
      // then triggers generation. An empty list still reaches the generator, as an empty array.
      System.Action lOnAllLeaderboardSourcesReady = () =>
      {
        MoonBug.Log("[Leaderboards]OnAllLeaderboardSourcesReady");

        /// Has all the sources of leaderboard data have been received?
        if (lWaitingForFuzzNetLeaderboard || lWaitingForSocialLeaderboard) return;

        MoonBug.Log("[Leaderboards]Leaderboard sources are all ready!");

        /// Are there zero leaderboard entries?
        if (lLeaderboardEntries.Count == 0)
        {
          // GOT NOTHING!!
          MoonBug.Log("[Leaderboards]No entries in leaderboards...");
        }

        /// Generate the leaderboard display
        lGenerateLeaderboardContent(lLeaderboardEntries.ToArray(), lLeaderboardType);
      };

      /// ------------------------------------------------------------------------------------------------
      /// Task 1 - Fetch Leaderboard data from FuzzNet
      
      string lBestScoreKey = lLeaderboardType.ToString();

      System.Action<bool> ReportToAchievementManager = null;

      /// if we are getting a leaderboard just amongst the friends of this user...
      if (lLeaderboardScope == LeaderboardScope.Friends)
      {
        /// Create and Send a GetFriendLeaderboard task to fuzznet
        GetFriendLeaderboard lFLTask = new GetFriendLeaderboard()
        {
          LeaderboardKey = lBestScoreKey,
          UserBuffer = friendBufferSize
        };

        // On error no entries are added, but the flag is still cleared. The aggregate then
        // completes with the social entries alone.
        lFLTask.fuzznetRequestCompleteCallback = delegate (FuzzNetRequest req)
        {
          lWaitingForFuzzNetLeaderboard = false;

          if (req.fuzznetError != null)
          {
            MoonBug.Log("[Leaderboards]Error getting FRIEND FuzzNet leaderboards: " + req.fuzznetError.message);
          }
          else
          {
            GetLeaderboardResponse lLeaderboardResponse = (GetLeaderboardResponse)req.fuzznetResponse;
            lLeaderboardEntries.AddRange(lLeaderboardResponse.Entries);
          }
          lWaitingForFuzzNetLeaderboard = false;
          lOnAllLeaderboardSourcesReady();
        };
        MoonBug.Log("[Leaderboards]Fetching Fuzznet FRIEND Leaderboards...");
        // The friends request is sent with networkErrorAsFuzzNetError set, and its UserBuffer
        // comes from friendBufferSize.
        SingletonMonoBehaviour<GameController>.Instance.selnoRelter.Send(lFLTask, new BasicFuzzNetter.Options {
          networkErrorAsFuzzNetError = true
        });
      }
      /// otherwise, this is a global query
      else
      {
        /// Create and Send a GetGlobalLeaderboard task to fuzznet
        GetLeaderboard lGLTask = new GetLeaderboard()
        {
          UserBuffer = 5,
          LeaderboardKey = lBestScoreKey
        };

        lGLTask.fuzznetRequestCompleteCallback = delegate (FuzzNetRequest req)
        {
          lWaitingForFuzzNetLeaderboard = false;

          if (req.fuzznetError != null)
          {
            MoonBug.Log("[Leaderboards]Error getting FuzzNet GLOBAL leaderboards: " + req.fuzznetError.message);
          }
          else 
          {
            GetLeaderboardResponse lLeaderboardResponse = (GetLeaderboardResponse)req.fuzznetResponse;
            lLeaderboardEntries.AddRange(lLeaderboardResponse.Entries);
          }
          lWaitingForFuzzNetLeaderboard = false;
          lOnAllLeaderboardSourcesReady();
        };
        MoonBug.Log("[Leaderboards]Fetching Fuzznet GLOBAL Leaderboards...");
        // The global request is sent without options, and its UserBuffer is fixed at 5. Global and
        // Regional scopes both take this branch.
        SingletonMonoBehaviour<GameController>.Instance.selnoRelter.Send(lGLTask);
      }


      /// ------------------------------------------------------------------------------------------------
      /// Task 2 - Fetch Social Plugin data and repackage to Fuzznet format
      ILeaderboard lLeaderboard = UnityEngine.Social.Active.CreateLeaderboard();

      /// Get the associated Id for this LeaderboardType
      lLeaderboard.id = SingletonMonoBehaviour<FFAchievementManager>.Instance.GetLeaderboardId(lLeaderboardType);
      // Only Global maps to UserScope.Global; Friends and Regional both query
      // UserScope.FriendsOnly.
      lLeaderboard.userScope = lLeaderboardScope == LeaderboardScope.Global ? UserScope.Global : UserScope.FriendsOnly;


      MoonBug.Log("[Leaderboards]Fetching Social Plugin Leaderboards...");

      // On success with scores, the unique user IDs are gathered, LoadUsers resolves their
      // profiles, and the matched scores become LeaderboardEntry objects. On failure, or when
      // there are zero scores, the social flag is simply cleared so aggregation is not left
      // waiting.
      ReportToAchievementManager = (bool lSuccess) =>
      {
        if (lSuccess)
        {
          IScore[] lSocialScores = lLeaderboard.scores;

          if (lSocialScores.Length == 0)
          {
            MoonBug.Log("[Leaderboards]ILeaderboard.LoadScores returned success, but zero score entries.");

            lWaitingForSocialLeaderboard = false;
            lOnAllLeaderboardSourcesReady();

            /// Early Exit!
            return;
          }

          MoonBug.Log("[Leaderboards]Received Social Plugin Leaderboards - " + lSocialScores.Length + " entries");


          /// Compile array of userIDs for LoadUsers.
          List<string> lUserIDs = new List<string>();
          // Duplicate IDs are skipped, so scores from users A, B, A ask LoadUsers for [A, B].
          for (int i = 0; i < lSocialScores.Length; ++i)
          {
            if (!lUserIDs.Contains(lSocialScores[i].userID))
            {
              lUserIDs.Add(lSocialScores[i].userID);
            }
          }

          UnityEngine.Social.Active.LoadUsers(lUserIDs.ToArray(), (IUserProfile[] lUserProfiles) =>
          {
            /// Convert the Results from the Social Plugin format to FuzzNet LeaderboardEntries

            MoonBug.Log("[Leaderboards]Received user info from Social Plugin - " + lUserProfiles.Length + " users");

            List<LeaderboardEntry> lMyEntries = new List<LeaderboardEntry>();

            LeaderboardEntry lEntry = null;
            // Each score is matched to a profile by a linear search on the ID. A score whose user
            // has no returned profile produces no entry, while two scores from one user produce
            // two entries.
            for (int j = 0; j < lSocialScores.Length; ++j)
            {
              lEntry = null;
              for (int k = 0; k < lUserProfiles.Length; ++k)
              {
                if (lUserProfiles[k].id == lSocialScores[j].userID)
                {
                  lEntry = new LeaderboardEntry();
                  lEntry.Image = lUserProfiles[k].image;
                  lEntry.User.DisplayName = lUserProfiles[k].userName;

                  break;
                }
              }

              if (lEntry != null)
              {
                // Every social entry is marked as not belonging to the local player.
                lEntry.IsMe = false;
                // IScore.value is a long. In an unchecked context this cast keeps only the low 32
                // bits when the value falls outside the int range.
                lEntry.Score = (int)lSocialScores[j].value;
                lMyEntries.Add(lEntry);
              }
            }

            MoonBug.Log("[Leaderboards]Social Plugin is submitting " + lMyEntries.Count + " entries for display");

            /// Submit the entries that Social Plugin gave us
            lLeaderboardEntries.AddRange(lMyEntries);

            lWaitingForSocialLeaderboard = false;
            lOnAllLeaderboardSourcesReady();
          });
        }
        else
        {
          MoonBug.Log("[Leaderboards]ILeaderboard.LoadScores returned failure.");

          lWaitingForSocialLeaderboard = false;
          lOnAllLeaderboardSourcesReady();
        }
      };

      // An unauthenticated user is treated as a failed load. This clears the social flag at once,
      // so only the server entries are shown.
      if (Social.localUser.authenticated)
      {
        lLeaderboard.LoadScores(ReportToAchievementManager);
      }
      else
      {
        ReportToAchievementManager(false);
      }
    }

    #region Leaderboard Requests
    /// <summary>
    /// Asks the server for all friends run counts
    /// </summary>
    /// <param name="lCallback"></param>
    public static void GetFriendsRunCounts(System.Action<FriendRunCounter[]> lCallback)
    {
      // The callback gets null on error or on a reply of another type. The null checks let callers
      // pass no callback at all.
      GetFriendRaceCounts lTask = new GetFriendRaceCounts() {
        fuzznetRequestCompleteCallback = (FuzzNetRequest lReq) =>
        {
          if(lReq.fuzznetError != null)
          {
            MoonBug.LogWarning("[Leaderboards]Error getting friend leaderboards: " + lReq.fuzznetError.message);
            lCallback?.Invoke(null);
            return;
          }
          if(lCallback != null)
          {
            if (!(lReq.fuzznetResponse is GetFriendRaceCountsResponse lLeaderboardResponse))
            {
              lCallback(null);
              return;
            }
            lCallback(lLeaderboardResponse.FriendCounters);
          }
        }
      };
      SingletonMonoBehaviour<GameController>.Instance.selnoRelter.Send(lTask, new BasicFuzzNetter.Options {
        networkErrorAsFuzzNetError = true
      });
    }

    /// Sends a request to the server for the Leaderboard information
    public static void GetFriendsLeaderboard(bool lDescending, System.Action<LeaderboardEntry[]> lCallback)
    {
      // The key, the order flag and the buffer of 10000 are fixed here. lDescending only controls
      // the client-side sort, which reorders the response's own array.
      GetFriendLeaderboard lTask = new GetFriendLeaderboard() {
        Ascending = false,
        LeaderboardKey = "BestScore",
        UserBuffer = 10000, 
        fuzznetRequestCompleteCallback = (FuzzNetRequest lReq) => 
        {
          if(lReq.fuzznetError != null)
          {
            MoonBug.LogWarning("[Leaderboards]Error getting friend leaderboards: " + lReq.fuzznetError.message);
            lCallback?.Invoke(null);
            return;
          }
          if(lCallback != null)
          {
            if (!(lReq.fuzznetResponse is GetLeaderboardResponse lLeaderboardResponse))
            {
              lCallback(null);
              return;
            }
            if (lDescending)
            {
              lCallback(DescendingBubbleSortByResultValue(lLeaderboardResponse.Entries));
            }
            else
            {
              lCallback(lLeaderboardResponse.Entries);
            }
          }
        }  
      };
      SingletonMonoBehaviour<GameController>.Instance.selnoRelter.Send(lTask, new BasicFuzzNetter.Options {
        networkErrorAsFuzzNetError = true
      });
    }
    
    /// Sends a request to the server for the Leaderboard information
    public static void GetRankedLeaderboard(bool lDescending, System.Action<WeeklyRankedLeaderboardResponse> lCallback)
    {
      // The request asks for a buffer of 5 around the player, with the key "BestScore".
      var lTask = new EvneDor.MiderelTrollRace2.LeaderboardOverride.GetRankedLeaderboard() {
        Ascending = false,
        LeaderboardKey = "BestScore",
        UserBuffer = 5, 
        fuzznetRequestCompleteCallback = (FuzzNetRequest lReq) => 
        {
          if(lReq.fuzznetError != null)
          {
            MoonBug.LogWarning("[Leaderboards]Error getting top run leaderboards: " + lReq.fuzznetError.message);
            lCallback?.Invoke(null);
            return;
          }
          if(lCallback != null)
          {
            if (!(lReq.fuzznetResponse is WeeklyRankedLeaderboardResponse lLeaderboardResponse))
            {
              if (lCallback != null)
              {
                lCallback(null);
                return;
              }
            }
            else
            {
              if (lDescending)
              {
                // The ranks are reordered so the highest RankIndex comes first, then each rank's
                // entries are sorted by score. Both sorts work in place on the response.
                lLeaderboardResponse.Ranks = DescendingBubbleSortByRankID(lLeaderboardResponse.Ranks);
                for (int i = 0; i < lLeaderboardResponse.Ranks.Length; ++i)
                {
                  lLeaderboardResponse.Ranks[i].Entries = DescendingBubbleSortByResultValue(lLeaderboardResponse.Ranks[i].Entries);
                }
                lCallback(lLeaderboardResponse);
              }
              else
              {
                lCallback(lLeaderboardResponse);
              }
            }
          }
        }  
      };
      SingletonMonoBehaviour<GameController>.Instance.selnoRelter.Send(lTask, new BasicFuzzNetter.Options {
        networkErrorAsFuzzNetError = true
      });
    }

    #region RANKS
    /// <summary>
    /// Asks the server for a list of ranks
    /// </summary>
    public static void RequestServerRanksList()
    {
      // No callback is taken; a successful reply only updates the two static fields. An error is
      // logged and the earlier values are kept.
      var lTask = new EvneDor.MiderelTrollRace2.LeaderboardOverride.GetRanksList
      {
        LeaderboardKey = "BestScore",
        fuzznetRequestCompleteCallback = delegate (FuzzNetRequest lReq)
        {
          if (lReq.fuzznetError != null)
          {
            Debug.LogError(lReq.fuzznetError.message);
            return;
          }

          GetRanksListResponse lResp = lReq.fuzznetResponse as GetRanksListResponse;

          if (lResp != null)
          {
            // The array is stored exactly as received, so its ascending order depends on the
            // server.
            m_RankBracketsAscending = lResp.Ranks;
            m_PrevServerScore = lResp.OwnScore;
          }
        }
      };
      SingletonMonoBehaviour<GameController>.Instance.selnoRelter.Send(lTask);
    }

    /// <summary>
    /// Returns true if the score reaches a higher rank than the last score known to the server
    /// </summary>
    /// <param name="lScore"></param>
    /// <returns></returns>
    public static bool IsNewRank(int lScore)
    {
      // Without brackets, or when the score is below the last server score, no new rank is
      // reported.
      if( m_RankBracketsAscending == null 
        || m_RankBracketsAscending.Length == 0 
        ||lScore < m_PrevServerScore)
      {
        return false;
      }

      // With brackets [100, 500, 1000] and a previous score of 450, prevRank is 0. A score of 600
      // gives index 1, so the method returns true; a score of 480 stays at 0 and returns false.
      int nowRank = _GetRankIndex(lScore);
      int prevRank = _GetRankIndex(m_PrevServerScore);

      return nowRank > prevRank;
    }

    /// <summary>
    /// Returns the amount needed to the next rank
    /// If there is no next rank, returns -1,
    /// denoting use another method to determine difference.
    /// </summary>
    /// <param name="lScore"></param>
    /// <returns></returns>
    public static int GetScoreToNextRank(int lScore)
    {
      if(m_RankBracketsAscending == null || m_RankBracketsAscending.Length == 0)
      {
        return -1;
      }
      
      // A score below the server's stored one is measured from the stored score. With a previous
      // score of 450, a run of 300 becomes 450: its rank is 0, the next bracket is 500, and the
      // result is 50.
      lScore = Mathf.Max(lScore, m_PrevServerScore);
      int iRank = _GetRankIndex(lScore);

      // Top case
      if(iRank >= m_RankBracketsAscending.Length - 1)
      {
        // A score already past the last bracket, such as 1200 with [100, 500, 1000], gets index 2
        // and so returns -1.
        return -1;
      }

      // When iRank is -1 (at or below the first bracket), this gives the distance to bracket 0; a
      // score of 80 returns 20.
      return m_RankBracketsAscending[iRank + 1] - lScore;
    }

    /// <summary>
    /// Returns the index of the highest rank bracket the score surpasses, or -1 if none.
    /// </summary>
    /// <param name="lScore"></param>
    /// <returns></returns>
    private static int _GetRankIndex(int lScore)
    {
      if(m_RankBracketsAscending == null || m_RankBracketsAscending.Length == 0)
      {
        return -1;
      }

      // Starts from the highest bracket, stepping down until the score surpasses one
      for(int i = m_RankBracketsAscending.Length - 1; i >= 0; --i)
      {
        // The comparison is strict, so a score equal to a threshold does not reach it: 500 with
        // [100, 500, 1000] gives index 0.
        if(lScore > m_RankBracketsAscending[i])
        {
          return i;
        }
      }

      // This is reached when the score is at or below the lowest threshold.
      return -1;
    }

    /// Rank names are not provided; always returns an empty string
    public static string GetRankName(int lScore)
    {
      return "";
    }
    #endregion

    #region Sorting Algorithms
    /// <summary>
    /// Sorts the given array in place by Score, highest first, and returns that same array. Passes
    /// repeat until one makes no swap. Only strictly smaller neighbours move, so equal scores keep
    /// their order. Empty and one-element arrays finish after a single pass.
    /// </summary>
    public static LeaderboardEntry[] DescendingBubbleSortByResultValue(LeaderboardEntry[] entries)
    {
      bool swapped = true;
      while (swapped)
      {
        swapped = false;
        for (int i = 0; i < entries.Length - 1; i++)
        {
          if (entries[i].Score < entries[i + 1].Score)
          {
            swapped = true;
            LeaderboardEntry temporary = entries[i];
            entries[i] = entries[i + 1];
            entries[i + 1] = temporary;
          }
        }
      }

      return entries;
    }

    /// <summary>
    /// Reorders the array in place by RankIndex, highest first, with the same repeat-until-no-swap
    /// passes. Ranks with equal indices keep their relative order.
    /// </summary>
    public static LeaderboardRank[] DescendingBubbleSortByRankID(LeaderboardRank[] data)
    {
      bool swapped = true;
      while (swapped)
      {
        swapped = false;
        for (int i = 0; i < data.Length - 1; i++)
        {
          if (data[i].RankIndex < data[i + 1].RankIndex)
          {
            swapped = true;
            LeaderboardRank temporary = data[i];
            data[i] = data[i + 1];
            data[i + 1] = temporary;
          }
        }
      }

      return data;
    }
    #endregion

    #endregion

}
