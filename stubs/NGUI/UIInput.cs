// Stand-in for NGUI's UIInput (outside code, not served): a text field that holds its value and cursor position.
using UnityEngine;

public class UIInput : MonoBehaviour
{
    public delegate char OnValidate(string text, int charIndex, char addedChar);

    public OnValidate onValidate;

    [SerializeField] private string m_Value;
    private int m_CursorPosition;

    public string value
    {
        get { return m_Value; }
        set { m_Value = value ?? ""; }
    }

    public int cursorPosition
    {
        get { return m_CursorPosition; }
        set { m_CursorPosition = value; }
    }
}
