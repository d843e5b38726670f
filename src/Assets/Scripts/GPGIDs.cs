/// <summary>
///     Google Play Games achievement and leaderboard identifiers.
/// </summary>
public static class GPGIDs
{
    /// <summary>
    /// Each achievement constant holds its own member name in upper case behind the prefix
    /// ACHIEVEMENT_ID_, so achievement_triumphant holds ACHIEVEMENT_ID_TRIUMPHANT; a new entry
    /// should follow the same pattern so that name and value stay matched.
    /// </summary>
    public const string achievement_travelled_troll = "ACHIEVEMENT_ID_TRAVELLED_TROLL";
    public const string achievement_triumphant = "ACHIEVEMENT_ID_TRIUMPHANT";
    public const string achievement_flash_miderel = "ACHIEVEMENT_ID_FLASH_MIDEREL";
    public const string achievement_juggernaut = "ACHIEVEMENT_ID_JUGGERNAUT";
    public const string achievement_the_mobile_magnet_combo = "ACHIEVEMENT_ID_THE_MOBILE_MAGNET_COMBO";
    public const string achievement_skills_to_pay_the_bills = "ACHIEVEMENT_ID_SKILLS_TO_PAY_THE_BILLS";
    public const string achievement_boardslider = "ACHIEVEMENT_ID_BOARDSLIDER";
    public const string achievement_watch_your_head = "ACHIEVEMENT_ID_WATCH_YOUR_HEAD";
    public const string achievement_the_fast_attraction_combo = "ACHIEVEMENT_ID_THE_FAST_ATTRACTION_COMBO";
    /// <summary>
    /// Leaderboard identifiers are mixed in among the achievements rather than grouped together;
    /// they follow the same rule with the prefix LEADERBOARD_ID_, so leaderboard_coins holds
    /// LEADERBOARD_ID_COINS.
    /// </summary>
    public const string leaderboard_coins = "LEADERBOARD_ID_COINS";
    public const string achievement_fancy_pants = "ACHIEVEMENT_ID_FANCY_PANTS";
    public const string achievement_great_power = "ACHIEVEMENT_ID_GREAT_POWER";
    public const string achievement_old_friend = "ACHIEVEMENT_ID_OLD_FRIEND";
    /// <summary>
    /// Second of the three leaderboard identifiers; member order carries no meaning, since every
    /// entry is an independent string constant referenced by name.
    /// </summary>
    public const string leaderboard_distance = "LEADERBOARD_ID_DISTANCE";
    public const string achievement_magnetic_personality = "ACHIEVEMENT_ID_MAGNETIC_PERSONALITY";
    public const string achievement_the_great_dane = "ACHIEVEMENT_ID_THE_GREAT_DANE";
    public const string achievement_fast_money = "ACHIEVEMENT_ID_FAST_MONEY";
    public const string achievement_the_bang_for_buck_combo = "ACHIEVEMENT_ID_THE_BANG_FOR_BUCK_COMBO";
    public const string achievement_falling_with_style = "ACHIEVEMENT_ID_FALLING_WITH_STYLE";
    public const string achievement_dynamo = "ACHIEVEMENT_ID_DYNAMO";
    /// <summary>
    /// Third leaderboard identifier; like the other two, its value differs from the member name
    /// only in case and in the LEADERBOARD_ID_ prefix.
    /// </summary>
    public const string leaderboard_score = "LEADERBOARD_ID_SCORE";
    public const string achievement_supreme_performance = "ACHIEVEMENT_ID_SUPREME_PERFORMANCE";
    public const string achievement_skater_miderel = "ACHIEVEMENT_ID_SKATER_MIDEREL";
    public const string achievement_hugos_fortune = "ACHIEVEMENT_ID_HUGOS_FORTUNE";
    public const string achievement_run_miderel_run = "ACHIEVEMENT_ID_RUN_MIDEREL_RUN";
    public const string achievement_look_before_you_leap = "ACHIEVEMENT_ID_LOOK_BEFORE_YOU_LEAP";
    public const string achievement_millionaire = "ACHIEVEMENT_ID_MILLIONAIRE";
    public const string achievement_off_road = "ACHIEVEMENT_ID_OFF_ROAD";
    public const string achievement_bump_and_grind = "ACHIEVEMENT_ID_BUMP_AND_GRIND";
    public const string achievement_social_butterfly = "ACHIEVEMENT_ID_SOCIAL_BUTTERFLY";
    public const string achievement_regular_visitor = "ACHIEVEMENT_ID_REGULAR_VISITOR";
    /// <summary>
    /// These are const strings, so a changed value reaches the code that uses it only once that
    /// code is rebuilt.
    /// </summary>
    public const string achievement_great_responsibility = "ACHIEVEMENT_ID_GREAT_RESPONSIBILITY";
}
