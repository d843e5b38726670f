// Stand-in for NGUI's PropertyReference (outside code, not served): reads a property or field of a component by name.
using System;
using System.Reflection;
using UnityEngine;

[Serializable]
public class PropertyReference
{
    private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    [SerializeField] private Component m_Target;
    [SerializeField] private string m_Name;

    public PropertyReference()
    {
    }

    public PropertyReference(Component target, string fieldName)
    {
        m_Target = target;
        m_Name = fieldName;
    }

    public bool isValid
    {
        get { return m_Target != null && !string.IsNullOrEmpty(m_Name); }
    }

    public object Get()
    {
        if (!isValid)
        {
            return null;
        }
        PropertyInfo lProperty = m_Target.GetType().GetProperty(m_Name, Flags);
        if (lProperty != null)
        {
            return lProperty.GetValue(m_Target);
        }
        FieldInfo lField = m_Target.GetType().GetField(m_Name, Flags);
        return lField == null ? null : lField.GetValue(m_Target);
    }
}
