// The pickup kinds; PickupManager keeps one bit and one array slot per kind,
// and the shop's upgrade list runs from Miderel up to End.
public enum ePickups
{
    None,
    Coin,
    CointRing,
    Gem,
    Token,
    LetterPickup,
    MysteryBox,
    GiftDice,
    Skateboard,
    TrickGrind,
    Miderel,
    Magnet,
    CoinMultiplier,
    ScoreMultiplier,
    Rocket,
    DoubleJump,
    CoinJump,
    CoinBag,
    BoostStart,
    End,
    Count
}
