// Stand-in for the attributes of WellFired uSequencer (outside code, not served): plain markers for the editor's event list.
using System;

namespace WellFired
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class USequencerFriendlyNameAttribute : Attribute
    {
        public readonly string friendlyName;

        public USequencerFriendlyNameAttribute(string friendlyName)
        {
            this.friendlyName = friendlyName;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class USequencerEventAttribute : Attribute
    {
        public readonly string eventPath;

        public USequencerEventAttribute(string eventPath)
        {
            this.eventPath = eventPath;
        }
    }
}
