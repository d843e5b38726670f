// Stand-in for WellFired uSequencer (outside code, not served): the base of a cutscene event; nothing fires it, as nothing plays.
using UnityEngine;

namespace WellFired
{
    public abstract class USEventBase : MonoBehaviour
    {
        public abstract void FireEvent();

        public abstract void ProcessEvent(float deltaTime);

        public virtual void EndEvent()
        {
        }

        public virtual void StopEvent()
        {
        }

        public virtual void UndoEvent()
        {
        }
    }
}
