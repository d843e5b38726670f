// EvneDor game challenges (the maker's own code, missing from the first commit): the state of a friend challenge.
namespace EvneDor.MiderelTrollRace2
{
    // FriendChallenge.State holds the name: a challenge whose run has been played is Attempted.
    public enum ChallengeState
    {
        Attempted
    }
}
