// The kinds of daily event bulletin.
public enum eDailyEventType
{
    CharacterBonus,
    TemporaryItem,
    MysteryBoxBonus,
    ItemTrial,
    ItemDiscount,
    FootballCoinBonus
}
