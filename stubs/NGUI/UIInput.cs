// Stand-in for NGUI's UIInput (outside code, not served): a text field that holds its value and cursor position. A value
// set is typed in: each character passes the field's validation, and a changed value runs the field's change list.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class UIInput : MonoBehaviour
{
    public delegate char OnValidate(string text, int charIndex, char addedChar);

    public OnValidate onValidate;

    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] private string m_Value;
    private int m_CursorPosition;

    public string value
    {
        get { return m_Value; }
        set
        {
            StringBuilder lText = new StringBuilder();
            foreach (char lTyped in value ?? "")
            {
                char lKept = onValidate == null ? lTyped : onValidate(lText.ToString(), lText.Length, lTyped);
                if (lKept != '\0')
                {
                    lText.Append(lKept);
                }
            }
            if (m_Value != lText.ToString())
            {
                m_Value = lText.ToString();
                EventDelegate.Execute(onChange);
            }
        }
    }

    public int cursorPosition
    {
        get { return m_CursorPosition; }
        set { m_CursorPosition = value; }
    }
}
