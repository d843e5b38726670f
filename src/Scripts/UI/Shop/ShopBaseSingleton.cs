using UnityEngine;

public class ShopBaseSingleton<T> : ShopBase where T : class
{
    static T m_Instance;

    public static T Instance
    {
        get
        {
			if (m_Instance == null)
			{
				// The lookup includes inactive objects, expects at least one T under the UI's
				// parent, and caches the first one found.
				m_Instance = SingletonMonoBehaviour<UI>.Instance.transform.parent.GetComponentsInChildren<T>(true)[0];
			}
			
			return m_Instance;
        }
    }

	protected GameObject m_GameObject;
	protected Transform m_Transform;

    public override void Awake()
    {
        base.Awake();

        // if you're here because you got a warning, make sure the component (or at least one instance of it) is on the first GO on the first frame or else you'll get this warning
	    if (m_Instance != null && (this as T) != m_Instance)
	    {
			Debug.LogWarning(string.Format("[Singleton]{0}.Awake DEFINED", GetType().Name));
		    return;
	    }

	    m_Instance = this as T;
	    m_Transform = transform;
	    m_GameObject = gameObject;
 
	    DontDestroyOnLoad(gameObject);
    }
}
