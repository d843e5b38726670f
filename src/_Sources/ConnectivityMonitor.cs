/*
 * Tracks whether each linked network client can reach its servers, and restores expired sessions.
 * LinkFuzzNetter wraps a client in a FuzzNetterLink and routes every response batch it receives
 * through OnResponseCallback. Update polls each link on a fixed interval by sending GetServerList.
 * A good reply rebuilds the endpoint list, syncs server time and marks the link online. A network
 * failure resets endpoints and marks it offline. Session-authentication failures go to
 * ResolveSessionErrors, which queues the requests per link until the link's reauthentication
 * handler reports back. IndicatorController turns status changes into a show/hide signal.
 */
using System;
using System.Collections.Generic;
using EvneDor;
using EvneDor.Ribbit.LoadBalancing;
using UnityEngine;

public class ConnectivityMonitor : SingletonMonoBehaviour<ConnectivityMonitor>
{
	/// <summary>
	/// Read by CheckForInternetConnectionInstantly, which polls it directly; nothing in this class
	/// assigns it.
	/// </summary>
	public static FuzzNetterLink Primary;

	/// <summary>
	/// Seconds between polls of each link, measured against Time.realtimeSinceStartup.
	/// </summary>
	public int PollingIntervalInSeconds = 30;
	/// <summary>
	/// Created in Awake, so LinkFuzzNetter must not run before Awake; Update walks this list every
	/// frame.
	/// </summary>
	protected List<FuzzNetterLink> _linkedFuzzNetters;

	/// <summary>
	/// A key being present means a reauthentication attempt for that link is in flight; the entry
	/// is removed when the handler reports back.
	/// </summary>
	private Dictionary<FuzzNetterLink, List<FuzzNetRequest>> m_PendingRequestsByLink = new Dictionary<FuzzNetterLink, List<FuzzNetRequest>>();



	public override void Awake ()
	{
		base.Awake ();

		_linkedFuzzNetters = new List<FuzzNetterLink> ();						// Creating a list to store FuzzNetterLinks
	}

	/// <summary>
	/// Links are not deduplicated, so linking the same client twice creates two links that are both
	/// polled and both subscribed to its responses.
	/// </summary>
	public FuzzNetterLink LinkFuzzNetter(BasicFuzzNetter fuzzNetter)			// Linking FuzzNetters
	{
		FuzzNetterLink link = new FuzzNetterLink ();

		link.FuzzNetter = fuzzNetter;
		link.FuzzNetter.OnResponseReceivedForRequests += link.OnResponseCallback;					// Creates a response listener on the FuzzNetter

		_linkedFuzzNetters.Add (link);																// Saves the FuzzNetter in a list

		return link;
	}

	public class FuzzNetterLink
	{
		/// <summary>
		/// Zero means "poll on the next Update"; PollFuzzNetter stores whole seconds and never
		/// stores zero itself.
		/// </summary>
		public float LastPollTime;

		/// <summary>
		/// Null means the state has never been determined; CurrentlyOnline reports false for it,
		/// yet SetToOfflineMode still treats it as a transition and raises OnConnectionDown once.
		/// </summary>
		private bool? _CurrentlyOnline;
		public bool CurrentlyOnline
		{
			get
			{
				return _CurrentlyOnline.GetValueOrDefault ();
			}
		}
		public BasicFuzzNetter FuzzNetter;
		private bool _SupportsRibbit;

		public bool SupportsRibbit
		{
			get
			{
				return _SupportsRibbit;
			}
		}
		public List<string> InitialSeeds;
		public AttemptSessionReauthenticationDelegate OnSessionRequiresReauthentication;

		/// <summary>
		/// Must be called after the client's endPointUrls are filled, since those become the seeds
		/// every later poll resets to; links without it are skipped by polling. Returns this so it
		/// can be chained onto LinkFuzzNetter.
		/// </summary>
		public FuzzNetterLink EnableRibbit ()
		{
			_SupportsRibbit = true;
			InitialSeeds = new List<string> (FuzzNetter.endPointUrls.ToArray ());				// Remembering the initial seed endpoints

			return this;
		}

		/// <summary>
		/// Raises OnConnectionUp only on a change from offline or unknown to online; repeated calls
		/// while online do nothing.
		/// </summary>
		public void SetToOnlineMode ()
		{
			if (!CurrentlyOnline)
			{
				MoonBug.Log ("[Connectivity] Connection has come up.");

				_CurrentlyOnline = true;
				if (OnConnectionUp != null)
				{
					OnConnectionUp (FuzzNetter);
				} else
				{
					MoonBug.LogWarning ("[Connectivity] OnConnectionUp has no listeners.");
				}
			}
		}
		public void SetToOfflineMode ()
		{
			if (CurrentlyOnline || !_CurrentlyOnline.HasValue)
			{
				MoonBug.Log ("[Connectivity] Connection has gone down.");

				_CurrentlyOnline = false;
				if (OnConnectionDown != null)
				{
					OnConnectionDown (FuzzNetter);
				} else
				{
					MoonBug.LogWarning ("[Connectivity] OnConnectionDown has no listeners.");
				}
			} else
			{
				MoonBug.Log ("[Connectivity] Connection is still down.");
			}
		}
		/// <summary>
		/// Receives every batch the client completes. Requests with neither error nor response
		/// count as a network failure but still pass on. Session-authentication failures are
		/// removed and handed to reauthentication, so the normal callbacks never see them.
		/// </summary>
		public void OnResponseCallback (FuzzNetRequest[] requests, BasicFuzzNetter.HandleCallbacksDelegate continueProcessing)
		{
			List<FuzzNetRequest> filteredRequests = new List<FuzzNetRequest>(requests);
			bool hasNetworkError = false;
			bool hasVerificationError = false;
			List<FuzzNetRequest> verificationRequestList = new List<FuzzNetRequest>();
			for (int i = 0; i < requests.Length; i++)
			{
				// Checking to see if there has been a network error:
				if (requests [i].fuzznetError == null && requests [i].fuzznetResponse == null)
				{
					hasNetworkError = true;
				}

				// Checking to see if there has been a session validity error:
				if (requests [i].fuzznetError != null && requests [i].fuzznetError is SessionAuthenticationError)
				{
					hasVerificationError = true;
					verificationRequestList.Add ( requests [i] );
					filteredRequests.Remove (requests [i]);
				}
			}

			// A network error occurred - switching to offline mode:
			if (hasNetworkError)
			{
				SetToOfflineMode ();
				// Forces Update to poll this link on the next frame, so recovery is noticed
				// without waiting out the interval.
				LastPollTime = 0;
			}

			// A session error occurred - switching to new session if possible:
			if (hasVerificationError)
			{
				hasVerificationError = true;
				// The link holds no reference to the monitor, so it reaches it through the
				// singleton Instance.
				Instance.ResolveSessionErrors (this,verificationRequestList.ToArray());
			}



			// If every request was a session failure, continueProcessing is not called for this
			// batch.
			if (filteredRequests.Count > 0)
			{
				continueProcessing (filteredRequests.ToArray ());
			}
		}

		public event ConnectivityStatusChangeDelegate OnConnectionUp;
		public event ConnectivityStatusChangeDelegate OnConnectionDown;

	}

	public delegate void ConnectivityStatusChangeDelegate(BasicFuzzNetter fuzzNetter);
	public delegate void AttemptSessionReauthenticationDelegate(AuthenticatedFuzzNetter fuzzNetter, Action<bool> sessionReauthenticationComplete);



	private void Update()
	{
		for (int i = 0; i < _linkedFuzzNetters.Count; i++)
		{
			FuzzNetterLink link = _linkedFuzzNetters [i];
			// Example: interval 30, LastPollTime 100, realtime 130.5 gives 30.5 > 30, so a poll is
			// sent; nothing here stops a new poll while an earlier one is still unanswered.
			if (Time.realtimeSinceStartup - link.LastPollTime > PollingIntervalInSeconds ||			// The polling interval has elapsed
				link.LastPollTime == 0)																// No connection has ever been polled, so try now.
				{
				PollFuzzNetter (link);
			}
		}
	}

	private void PollFuzzNetter(FuzzNetterLink link, Action<bool> HasInternetCallback = null)
	{
		// Truncates to whole seconds; a poll within the first second gives 0, which would mean
		// "never polled" and trigger a poll every frame, so it is bumped to 0.1 (e.g. realtime 0.7
		// → 0 → 0.1, next poll after 30.1).
		link.LastPollTime = (int)Time.realtimeSinceStartup;
		if (link.LastPollTime == 0)
		{
			link.LastPollTime = 0.1f;
		}

		if (link.SupportsRibbit)
		{
			// Create the network request
			GetServerList getServerListRequest = new GetServerList();

			// Send the network request
			link.FuzzNetter.Send(getServerListRequest, new BasicFuzzNetter.Options() { networkErrorAsFuzzNetError = true });


			getServerListRequest.fuzznetRequestCompleteCallback = delegate(FuzzNetRequest req)
			{
				// Handle the response
				if (req.fuzznetError != null)
				{
					if (req.fuzznetError is FuzznetNetworkAccessError)
					{
						// Drops any server-supplied endpoints and falls back to the seeds captured
						// by EnableRibbit.
						link.FuzzNetter.endPointUrls = new List<string>(link.InitialSeeds.ToArray());

						link.SetToOfflineMode ();
					}
					else if (req.fuzznetError is SessionAuthenticationError)
					{
						MoonBug.Log("[Connectivity] Session error - may be in need of re-authentication.");
						// The poll request joins the same per-link queue, so it is resent once
						// reauthentication succeeds.
						ResolveSessionErrors (link, new FuzzNetRequest[] { req });
					}
					else
					{
						Debug.LogError("[Connectivity] An unknown connection error has occurred while updating the load balancing list.");
					}

					if (HasInternetCallback != null)
					{
						HasInternetCallback (false);
					}

				}
				else
				{
					var response = req.fuzznetResponse as GetServerListResponse;

					// We got a good response - update the server URLs
					link.FuzzNetter.endPointUrls = new List<string>(link.InitialSeeds.ToArray());

					for (int i = 0; i < response.serverList.Length; i++)
					{
						link.FuzzNetter.SafelyAddEndpoint(response.serverList[i]);
					}

					FuzzNetTime.SynchroniseWithServerTime(response.dateTime);

					link.SetToOnlineMode ();

					if (HasInternetCallback != null)
					{
						HasInternetCallback (true);
					}
				}
			};
		}
		else
		{
			MoonBug.LogWarning("[Connectivity] Non-ribbit clusters are not currently supported - skipping FuzzNetter", show: false);
		}
	}

	/// <summary>
	/// Polls Primary at once, resetting its interval timer. The callback gets true on success and
	/// false on any error; for a link without EnableRibbit it is never called.
	/// </summary>
	public void CheckForInternetConnectionInstantly(Action<bool> hasInternetCallback)
	{
		PollFuzzNetter (Primary, hasInternetCallback);
	}



	/// <summary>
	/// Returns true when the requests were queued for a reauthentication attempt, false when the
	/// client is not authenticated or no handler is set.
	/// </summary>
	private bool ResolveSessionErrors (FuzzNetterLink link, FuzzNetRequest[] requests)
	{

		AuthenticatedFuzzNetter authenticatedFuzzNetter = link.FuzzNetter as AuthenticatedFuzzNetter;										// should always be authenticated, but nevermind
		if (authenticatedFuzzNetter == null)
		{
			Debug.LogError("[Connectivity] ResolveSessionErrors called on FuzzNetter which is not of type AuthenticatedFuzzNetter.");
			return false;
		}
		// The session is cleared even when no handler exists to restore it.
		authenticatedFuzzNetter.Session = null;


		if (link.OnSessionRequiresReauthentication != null)																					// can't resolve if nobody is listening
		{
			List<FuzzNetRequest> pendingRequests;
			if (m_PendingRequestsByLink.TryGetValue(link, out pendingRequests))																			// already in progress
			{
				pendingRequests.AddRange(requests);																// just add onto the list to be sent later
			}
			else
			{
				pendingRequests = new List<FuzzNetRequest>();														// Don't send the requests now, since it would cause infinite recursion if re-authentication resulted in someone needing to get the connection state again
				pendingRequests.AddRange(requests);
				m_PendingRequestsByLink[link] = pendingRequests;

				// The closure captures the same list stored in the dictionary, so requests queued
				// while waiting are sent too. On failure the queue is dropped and the link goes
				// offline. Either way the entry is removed, so the next error can start a new
				// attempt.
				link.OnSessionRequiresReauthentication(authenticatedFuzzNetter, delegate(bool success)
				{
					if (success)
					{
						link.FuzzNetter.Send(pendingRequests.ToArray(), new BasicFuzzNetter.Options());
					}
					else
					{
						Debug.LogError("[Connectivity] OnSessionRequiresReauthentication handler was unable to restore session validity.");
						link.SetToOfflineMode();
					}
					m_PendingRequestsByLink.Remove(link);
				});
			}
			return true;

		}
		else
		{
			MoonBug.LogWarning ("[Connectivity] OnSessionRequiresReauthentication has no listeners.");
		}

		return false;
	}

	/// <summary>
	/// Shows the indicator only when inside a displayable zone and the link is not online. An
	/// undetermined link counts as offline, so entering the zone before the first poll shows it.
	/// </summary>
	public class IndicatorController
	{

		public delegate void DisplayStatusChangeDelegate(bool showIndicator);
		public event DisplayStatusChangeDelegate OnDisplayStatusChange;


		public IndicatorController(FuzzNetterLink fuzzNetterLink)
		{
			fuzzNetterLink.OnConnectionDown += OnConnectionChanged;
			fuzzNetterLink.OnConnectionUp += OnConnectionChanged;

			_FuzzNetterLink = fuzzNetterLink;
		}

		private void OnConnectionChanged(BasicFuzzNetter fuzzNetter)
		{
			StatusChangeOccured ();
		}

		private bool _IsInsideDisplayableZone;

		public bool IsInsideDisplayableZone
		{
			get
			{
				return _IsInsideDisplayableZone;
			}
			set
			{
				_IsInsideDisplayableZone = value;
				// Raises the event on every set, even when the value is unchanged.
				StatusChangeOccured ();
			}
		}
		private void StatusChangeOccured()
		{
			if (OnDisplayStatusChange != null)
			{
				if (_IsInsideDisplayableZone && !_FuzzNetterLink.CurrentlyOnline)
				{
					OnDisplayStatusChange (true);
				} else
				{
					OnDisplayStatusChange (false);
				}
			}
		}

		private FuzzNetterLink _FuzzNetterLink;
	}
}
