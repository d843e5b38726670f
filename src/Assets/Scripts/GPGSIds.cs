// Replacement for the game's GPGSIds, the Google Play Games resource ids that the plugin's setup writes into the
// project: the achievements that the game reports.
public static class GPGSIds
{
    public const string achievement_regular_visitor = "achievement_regular_visitor";
    public const string achievement_old_friend = "achievement_old_friend";
}
