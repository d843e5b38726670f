/*
 * Chases a single challenger before falling back to the ordinary friend stream. While the player
 * is below the challenge score, each empty-stack fetch pushes one made-up entry holding the
 * challenger's name, image and score. The huge initial trail makes that entry visible from the
 * start. Once the player reaches the score, fetching defers to the base class and the trail drops
 * to the normal constant.
 */
using EvneDor.MiderelTrollRace2.FriendChallenge;
using EvneDor.MiderelTrollRace2.Leaderboard;

public class FriendChallengeChaser : FriendChaser
{
	private int m_FriendChallengeScore;
	private string m_FriendChallengeDisplayName;
	private string m_FriendChallengeImageUrl;

	public FriendChallengeChaser(EvneDor.MiderelTrollRace2.FriendChallenge.FriendChallenge lChallenge)
	{
		m_FriendChallengeDisplayName = lChallenge.Challenger.DisplayName;
		m_FriendChallengeImageUrl = lChallenge.Challenger.ImageUrl;
		m_FriendChallengeScore = lChallenge.Result;
		// Enum.Parse throws if the challenge's leaderboard string names no LeaderboardType member.
		m_LeaderboardType = (LeaderboardType) System.Enum.Parse(typeof(LeaderboardType), lChallenge.LeaderboardType);
		m_ScoreMaximumTrail = int.MaxValue;
	}

	protected override void _FetchNextFriends(int lCurrentScore)
	{
		// Bawl if we're disabled or the score valued exceeded the challenge score.
		if (m_FriendChaserDisabled)
		{
			return;
		}

		// The base class fetches only when the stack is empty, so this runs again after the
		// challenger entry is passed and popped; from then on the server stream is used.
		if (lCurrentScore >= m_FriendChallengeScore)
		{
			base._FetchNextFriends(lCurrentScore);
			m_ScoreMaximumTrail = SCORE_MAXIMUM_TRAIL;
		}
		else
		{
			// Add a single fake score to represent the challenge user then.
			EvneDor.MiderelTrollRace2.FriendChase.FriendChaseScore newScore = new EvneDor.MiderelTrollRace2.FriendChase.FriendChaseScore();
			newScore.DisplayName = m_FriendChallengeDisplayName;
			newScore.ImageUrl = m_FriendChallengeImageUrl;
			newScore.Score = m_FriendChallengeScore;
			m_FriendChaseScores.Push(newScore);
		}
	}
}
