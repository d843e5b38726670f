// The powers a skateboard gives, as OutfitPowerManager keeps them.
public enum eSkateboardPower
{
    SpeedBoost,
    TrailEffect,
    JumpHeight,
    Magnet,
    Invincibility,
    ComboMultiplier,
    CoinMultiplier,
    Teleport,
    ScyllaTimer,
    GrindRecharging
}
