/// <summary>
/// A screen type that adds nothing to UIScreen.
/// </summary>
public class BoostStartOverlay : UIScreen
{
}
