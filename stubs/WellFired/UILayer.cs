// Stand-in for WellFired uSequencer's UILayer (outside code, not served): the screen layer that a uSequencer event draws on; no value is read.
namespace WellFired
{
    public enum UILayer
    {
    }
}
