// EvneDor game leaderboards (the maker's own code, missing from the first commit): the game's leaderboards.
namespace EvneDor.MiderelTrollRace2.Leaderboard
{
    // Each name is also the leaderboard's key on the server and on the social platform.
    public enum LeaderboardType
    {
        BestScore,
        BestCoins,
        BestDistance
    }
}
