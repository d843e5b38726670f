// Stand-in for UnityEngine.Coroutine (Unity engine): a running coroutine, stepped by the PlayerLoop.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal object m_Waiting;
        internal float m_ResumeTime;
        internal bool m_Done;
        internal string m_MethodName;

        internal Coroutine(MonoBehaviour pOwner, IEnumerator pRoutine)
        {
            m_Owner = pOwner;
            m_Routine = pRoutine;
            m_Stack.Push(pRoutine);
        }

        // Runs until the next yield that waits; false once the routine has ended.
        internal void Advance()
        {
            m_Waiting = null;
            while (!m_Done && m_Stack.Count > 0)
            {
                IEnumerator lTop = m_Stack.Peek();
                if (!lTop.MoveNext())
                {
                    m_Stack.Pop();
                    continue;
                }
                object lCurrent = lTop.Current;
                if (lCurrent is IEnumerator lNested)
                {
                    m_Stack.Push(lNested);
                    continue;
                }
                if (lCurrent is WaitForSeconds lWait)
                {
                    m_ResumeTime = Time.time + lWait.m_Seconds;
                }
                m_Waiting = lCurrent;
                return;
            }
            m_Done = true;
        }

        internal bool Ready(bool pEndOfFrame)
        {
            if (m_Waiting is WaitForEndOfFrame)
            {
                return pEndOfFrame;
            }
            if (pEndOfFrame)
            {
                return false;
            }
            if (m_Waiting is WaitForSeconds)
            {
                return Time.time >= m_ResumeTime;
            }
            if (m_Waiting is Coroutine lOther)
            {
                return lOther.m_Done;
            }
            // Any other yield resumes at the next step here, WaitForFixedUpdate included, which
            // Unity holds until the fixed update.
            return true;
        }
    }
}
