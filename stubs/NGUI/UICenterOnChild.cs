// Stand-in for NGUI's UICenterOnChild (outside code, not served): centring on a child ends on the next frame, running onFinished.
using UnityEngine;

public class UICenterOnChild : MonoBehaviour
{
    public delegate void OnCenterCallback(GameObject centeredObject);

    public SpringPanel.OnFinished onFinished;

    private bool m_Centering;

    public void CenterOn(Transform target)
    {
        m_Centering = true;
    }

    private void Update()
    {
        if (m_Centering)
        {
            m_Centering = false;
            onFinished?.Invoke();
        }
    }
}
