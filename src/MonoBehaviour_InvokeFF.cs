// Invoke by name after a time or a number of frames,
// with arguments, and their cancel and check; run as coroutines of the behaviour.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Runs a named method of a behaviour after a wait in seconds or a count of frames, as a coroutine
/// on that behaviour. Every scheduled call becomes a Pending entry in one static list shared by all
/// behaviours. Start adds the entry, Run removes it just before the call, and CancelInvokeFF
/// removes it and stops its coroutine. Entries whose behaviour is gone or inactive are pruned
/// whenever a call is started or checked.
/// </summary>
public static class MonoBehaviour_InvokeFF
{
    private class Pending
    {
        public MonoBehaviour m_Behaviour;
        public string m_Method;
        public Coroutine m_Coroutine;
    }

    /// <summary>
    /// Entries are matched by behaviour and method name only, so two pending calls of one name on
    /// one behaviour are cancelled together.
    /// </summary>
    private static readonly List<Pending> s_Pending = new List<Pending>();

    public static void InvokeFF(this MonoBehaviour behaviour, string methodName, float time, params object[] args)
    {
        Start(behaviour, methodName, new WaitForSeconds(time), 0, args);
    }

    public static void InvokeFrameFF(this MonoBehaviour behaviour, string methodName, int frames = 1)
    {
        Start(behaviour, methodName, null, frames, null);
    }

    public static void CancelInvokeFF(this MonoBehaviour behaviour, string methodName)
    {
        // FindAll returns a separate list, so removing from s_Pending inside this loop is allowed.
        foreach (Pending lPending in s_Pending.FindAll(lCandidate => lCandidate.m_Behaviour == behaviour && lCandidate.m_Method == methodName))
        {
            if (lPending.m_Coroutine != null)
            {
                behaviour.StopCoroutine(lPending.m_Coroutine);
            }
            s_Pending.Remove(lPending);
        }
    }

    public static bool CheckInvokeFF(this MonoBehaviour behaviour, string methodName)
    {
        s_Pending.RemoveAll(lCandidate => lCandidate.m_Behaviour == null || !lCandidate.m_Behaviour.gameObject.activeInHierarchy);
        return s_Pending.Exists(lCandidate => lCandidate.m_Behaviour == behaviour && lCandidate.m_Method == methodName);
    }

    private static void Start(MonoBehaviour pBehaviour, string pMethod, YieldInstruction pWait, int pFrames, object[] pArgs)
    {
        s_Pending.RemoveAll(lCandidate => lCandidate.m_Behaviour == null || !lCandidate.m_Behaviour.gameObject.activeInHierarchy);
        Pending lPending = new Pending { m_Behaviour = pBehaviour, m_Method = pMethod };
        s_Pending.Add(lPending);
        // The entry is added before StartCoroutine, so Run's Remove finds it even when
        // InvokeFrameFF with zero frames runs to the call before StartCoroutine returns.
        lPending.m_Coroutine = pBehaviour.StartCoroutine(Run(lPending, pWait, pFrames, pArgs));
    }

    private static IEnumerator Run(Pending pPending, YieldInstruction pWait, int pFrames, object[] pArgs)
    {
        if (pWait != null)
        {
            yield return pWait;
        }
        for (int i = 0; i < pFrames; i++)
        {
            yield return null;
        }
        // Removing first means the called method can check or schedule the same name again without
        // seeing itself.
        s_Pending.Remove(pPending);
        MethodInfo lMethod = pPending.m_Behaviour.GetType().GetMethod(pPending.m_Method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        if (lMethod == null)
        {
            Debug.LogError(string.Format("InvokeFF: {0} has no method {1}", pPending.m_Behaviour.GetType().Name, pPending.m_Method));
            yield break;
        }
        // InvokeFF(b, "Go", 2f) passes an empty array, which becomes null here so that a method
        // with no parameters matches.
        lMethod.Invoke(pPending.m_Behaviour, pArgs != null && pArgs.Length > 0 ? pArgs : null);
    }
}
