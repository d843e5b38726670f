/*
 * Turns a letter label to face along the line from the main camera and animates a wobble and
 * bounce on its first child from two animation curves. SetLetter writes the same character into
 * both the foreground and background labels.
 */
using UnityEngine;

public class LetterPickupBounce : MonoBehaviour {
    public float m_YBounceScale = 0.2f;
    public float m_ZRotateScale = 5.0f;
    public AnimationCurve m_YBounce;
    public AnimationCurve m_ZRotate;

    private Transform m_Transform;
    private Transform m_TransformChild;
    /// <summary>
    /// Static, so the first instance's Start sets it and every instance shares it.
    /// </summary>
    private static Transform m_Camera;
    private float m_Time;

    private UILabel m_foreground;
    private UILabel m_background;

    void Start()
    {
        if(m_Camera == null)
        {
            m_Camera = SingletonMonoBehaviour<CameraController>.Instance.mainCameraTransform;
        }
    }

	void Awake ()
    {
        m_Transform = transform;
        m_TransformChild = transform.GetChild(0);

        Transform t = Transform_FindInChildren.FindInChildren(m_Transform, "Foreground");
		m_foreground = t.gameObject.GetComponent<UILabel>();
		t = Transform_FindInChildren.FindInChildren(m_Transform, "Background");
		m_background = t.gameObject.GetComponent<UILabel>();
    }

    void OnEnable()
    {
        m_Time = 0;
    }

    void Update ()
    {
        if (m_Camera != null)
        {
            // Looks along the camera-to-object direction, so the object's forward axis points away
            // from the camera.
            m_Transform.rotation = Quaternion.LookRotation(m_Transform.position - m_Camera.position);
            float zRotate = m_ZRotate.Evaluate(m_Time) * m_ZRotateScale;
            m_TransformChild.localRotation = Quaternion.Euler(0.0f, 0.0f, zRotate);

            // Curves are sampled by time since enable. A curve value of 0.5 with the default 0.2
            // scale lifts the child by 0.1 and keeps its x and z.
            float yBounce = m_YBounce.Evaluate(m_Time) * m_YBounceScale;
            m_TransformChild.localPosition = new Vector3(m_TransformChild.localPosition.x, yBounce, m_TransformChild.localPosition.z);

            m_Time += Time.deltaTime;
        }
    }

    internal void SetLetter(char v)
    {
        m_foreground.text = v.ToString();
        m_background.text = v.ToString();
    }
}
