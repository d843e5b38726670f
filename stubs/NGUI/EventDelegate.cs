// Stand-in for NGUI's EventDelegate (outside code, not served): a callback, or a method of a script called by name with its parameters.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

[Serializable]
public class EventDelegate
{
    public delegate void Callback();

    public class Parameter
    {
        public object value;

        public Parameter()
        {
        }

        public Parameter(object value)
        {
            this.value = value;
        }
    }

    [SerializeField] private MonoBehaviour m_Target;
    [SerializeField] private string m_MethodName;
    private Callback m_Callback;
    private Parameter[] m_Parameters;

    public EventDelegate()
    {
    }

    // A script's method is also kept by name, so that a copy made by Instantiate calls the copied script.
    public EventDelegate(Callback call)
    {
        m_Callback = call;
        m_Target = call == null ? null : call.Target as MonoBehaviour;
        m_MethodName = m_Target == null ? null : call.Method.Name;
    }

    public EventDelegate(MonoBehaviour target, string methodName)
    {
        m_Target = target;
        m_MethodName = methodName;
    }

    public bool isValid
    {
        get { return m_Callback != null || m_Target != null && !string.IsNullOrEmpty(m_MethodName); }
    }

    // One parameter for each parameter of the named method, for the caller to fill.
    public Parameter[] parameters
    {
        get
        {
            if (m_Parameters == null)
            {
                MethodInfo lMethod = FindMethod();
                m_Parameters = new Parameter[lMethod == null ? 0 : lMethod.GetParameters().Length];
                for (int i = 0; i < m_Parameters.Length; i++)
                {
                    m_Parameters[i] = new Parameter();
                }
            }
            return m_Parameters;
        }
    }

    private MethodInfo FindMethod()
    {
        for (Type lType = m_Target == null ? null : m_Target.GetType(); lType != null; lType = lType.BaseType)
        {
            MethodInfo lMethod = Array.Find(lType.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly), lFound => lFound.Name == m_MethodName);
            if (lMethod != null)
            {
                return lMethod;
            }
        }
        return null;
    }

    public void Execute()
    {
        if (m_Callback != null)
        {
            m_Callback();
            return;
        }
        MethodInfo lMethod = FindMethod();
        if (lMethod == null)
        {
            return;
        }
        try
        {
            lMethod.Invoke(m_Target, Array.ConvertAll(parameters, lParameter => lParameter.value));
        }
        catch (TargetInvocationException lException)
        {
            ExceptionDispatchInfo.Capture(lException.InnerException).Throw();
        }
    }

    // Runs each delegate of the list; the list may change while it runs.
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null)
        {
            return;
        }
        foreach (EventDelegate lDelegate in list.ToArray())
        {
            lDelegate?.Execute();
        }
    }

    public override bool Equals(object obj)
    {
        EventDelegate lOther = obj as EventDelegate;
        return lOther != null && Equals(m_Callback, lOther.m_Callback) && m_Target == lOther.m_Target && m_MethodName == lOther.m_MethodName;
    }

    public override int GetHashCode()
    {
        return (m_Callback == null ? 0 : m_Callback.GetHashCode()) ^ (m_MethodName == null ? 0 : m_MethodName.GetHashCode());
    }
}
