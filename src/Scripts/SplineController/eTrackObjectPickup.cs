// The pickups a track object's behaviour can depend on.
public enum eTrackObjectPickup
{
    Rocket,
    Magnet,
    ScoreMultiplier,
    CoinJump,
    DoubleJump,
    BoostStart,
    TrickGrind
}
