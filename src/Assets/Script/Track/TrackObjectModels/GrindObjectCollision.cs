/// <summary>
/// Obsolete collision subclass that adds nothing to the base track object collision.
/// </summary>
[System.Obsolete]
public class GrindObjectCollision : TrackObjectCollision
{
}
