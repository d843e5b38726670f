// Replacement for the game's eCollisionCutsceneType: the cutscene a collision plays, if any.
public enum eCollisionCutsceneType
{
    None,
    Car
}
