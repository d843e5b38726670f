/*
 * Shows how far the player is from a friend's distance, using a label, a progress bar and a
 * rotating dial.
 */
using UnityEngine;

public class FriendChaserController : MonoBehaviour
{
    [SerializeField] private UILabel m_Score;
    [SerializeField] private UITexture m_Texture;
    [SerializeField] private UISprite m_ProgressBar;
    [SerializeField] private GameObject m_DialRotation;

    int m_Distance = 0;

    public void Init(int lDistance, int lMyDistance)
    {
        m_Distance = lDistance;
        
        m_Score.text = lDistance.ToString();
        SetProgress(lMyDistance);
    }

    public void SetProgress(int lDistance)
    {
        // The ratio is own distance over friend distance, so Init must run first. Example: friend
        // 1000, own 500 gives ratio 0.5, fill 0.637, dial -229.32 degrees and label 500. The label
        // stays at 0 once the friend is passed.
        float lFillAmount = (float)lDistance / (float)m_Distance;
        m_ProgressBar.fillAmount = Mathf.Lerp(0.274f, 1f, lFillAmount);
        m_DialRotation.transform.localEulerAngles = new Vector3(0, 0, -Mathf.Lerp(98.64f, 360, lFillAmount));
        var friendDistance = m_Distance - lDistance;
        m_Score.text = (friendDistance > 0) ? friendDistance.ToString() : "0";
    }

    public UITexture texture { get { return m_Texture; } }
}
