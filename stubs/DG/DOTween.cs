// Stand-in for DOTween (DG.Tweening, outside code, not served): src/ only imports the namespace.
namespace DG.Tweening
{
    // Empty: the two `using DG.Tweening;` in src/ need the namespace to exist, and no line calls a member.
    public static class DOTween
    {
    }
}
