// Stand-in for Unibill.UnibillState (Unibill billing): how the biller started.
namespace Unibill
{
    public enum UnibillState
    {
        SUCCESS,
        SUCCESS_WITH_ERRORS
    }
}
