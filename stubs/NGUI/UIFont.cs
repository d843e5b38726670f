// Stand-in for NGUI's UIFont (outside code, not served): a font that holds the font that replaces it.
using UnityEngine;

public class UIFont : MonoBehaviour
{
    [SerializeField] private UIFont m_Replacement;

    public UIFont replacement
    {
        get { return m_Replacement; }
        set { m_Replacement = value; }
    }
}
