using System.Collections.Generic;
using EvneDor;
using EvneDor.MiderelTrollRace2.Challenge;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The network client. The server is gone, so an answer is checked as the objects HandleResponses makes of it,
    // and the game's own client from the host's scene 1 as it runs offline.
    public class NetworkTests : HostGame
    {
        [Fact]
        public void HandleResponsesGivesEachRequestItsResponseOrError()
        {
            new GameObject("FuzzNet").AddComponent<FuzzNetWWWSpool>();
            BasicFuzzNetter lFuzzNetter = new BasicFuzzNetter(new List<string>());
            FuzzNetRequest[] lRequests = { new EventChallengeRequest(), new DailyChallengeRequest() };

            // Entries under "r" go to the requests in order, first to first. "$classname" picks
            // each object's type.
            lFuzzNetter.HandleResponses("{\"r\": [" +
                "{\"$classname\": \"EvneDor.MiderelTrollRace2.Challenge.ChallengeResponse\", \"m_Challenges\": [" +
                "{\"$classname\": \"EvneDor.MiderelTrollRace2.Challenge.SelnorelChallengeBasic\", \"m_ChallengeID\": 7, \"m_GoalType\": \"Coins\", \"m_TargetValue\": 500}]}," +
                "{\"$classname\": \"EvneDor.SessionAuthenticationError\", \"message\": \"Session expired\"}]}",
                lRequests, lFuzzNetter.defaultOptions);

            ChallengeResponse lResponse = Assert.IsType<ChallengeResponse>(lRequests[0].fuzznetResponse);
            // A response entry sets fuzznetResponse and leaves fuzznetError null.
            Assert.Null(lRequests[0].fuzznetError);
            Assert.Equal(7, lResponse.m_Challenges[0].m_ChallengeID);
            Assert.Equal("Coins", lResponse.m_Challenges[0].m_GoalType);
            Assert.Equal(500, lResponse.m_Challenges[0].m_TargetValue);
            // An error entry sets fuzznetError and leaves fuzznetResponse null.
            Assert.Null(lRequests[1].fuzznetResponse);
            Assert.Equal("Session expired", Assert.IsType<SessionAuthenticationError>(lRequests[1].fuzznetError).message);
        }

        // Offline by the code's own choice: the game's client has no endpoint. Signing out of a social network makes a new
        // provisional identifier, whose session refresh the spool drops unanswered: no session.
        [Fact]
        public void OfflineSigningOutMakesANewProvisionalIdentifierAndNoSession()
        {
            StartGame();
            // No endpoint URLs, so no request leaves the client.
            Assert.Empty(GameController.Instance.selnoRelter.endPointUrls);
            string lFirst = AnonymousIdentifierManager.AnonymousIdentifier;
            Assert.Equal(lFirst, PlayerPrefs.GetString("AnonymousIdentifier"));

            AnonymousIdentifierManager.OnSocialNetworkLogout();
            // Five frames let the spool drop the session refresh.
            Step(5);
            Assert.NotEqual(lFirst, PlayerPrefs.GetString("AnonymousIdentifier"));
            Assert.True(AnonymousIdentifierManager.AnonymousIdentifierIsProvisional);
            // The dropped refresh leaves no session.
            Assert.Null(GameController.Instance.selnoRelter.Session);
        }
    }
}
