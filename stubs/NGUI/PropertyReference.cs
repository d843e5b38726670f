// Stand-in for NGUI's PropertyReference (outside code, not served): reads and sets a property or field of a component by
// name; a value set on text becomes its text.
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

    public void Set(object value)
    {
        // With no target this throws, while NGUI's Set, which returns a bool, gives false for a
        // reference that is not valid.
        PropertyInfo lProperty = m_Target.GetType().GetProperty(m_Name, Flags);
        FieldInfo lField = m_Target.GetType().GetField(m_Name, Flags);
        if ((lProperty != null ? lProperty.PropertyType : lField?.FieldType) == typeof(string) && value != null)
        {
            value = value.ToString();
        }
        if (lProperty != null)
        {
            lProperty.SetValue(m_Target, value);
        }
        else if (lField != null)
        {
            lField.SetValue(m_Target, value);
        }
    }
}
