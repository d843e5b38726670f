// The cutscene a collision plays, if any.
public enum eCollisionCutsceneType
{
    None,
    Car
}
