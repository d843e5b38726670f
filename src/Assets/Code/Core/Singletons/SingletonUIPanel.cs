using UnityEngine;

/// <summary>
/// Singleton pattern for UI Panels
/// </summary>
[RequireComponent(typeof(UIPanel))]
public class SingletonUIPanel<T> : MonoBehaviour where T : class
{
	// Singleton instance
	static private T m_Instance = null;

	/// <summary>
	/// Return a static instance of this type, returns exisitng instance or falls back to finding it on its panel.
	/// </summary>
	static public T Instance
	{
		get
		{
			// Resolved lazily on first access: the panel and its component are both looked up by
			// T's type name, so they must share that name. Stays null if no such panel exists, and
			// the lookup is retried on the next access.
			if (m_Instance == null)
			{
				UIPanel lFoundPanel = UI.Instance.GetPanel(typeof(T).Name);

				if (lFoundPanel != null)
				{
					m_Instance = lFoundPanel.GetComponent(typeof(T).Name) as T;
				}
			}

			return m_Instance;
		}
	}

	// Awake
	public virtual void Awake()
	{
		// A second instance leaves the first as the singleton and skips the caching and
		// DontDestroyOnLoad below.
		if (m_Instance != null && this as T != m_Instance)
		{
			Debug.LogWarning(string.Format("[Singleton]{0}.Awake DEFINED", GetType().Name));
			return;
		}

		m_Instance = this as T;

		// Cache transform and object retrieval.
		m_Transform = transform;
		m_GameObject = gameObject;

		// Ensure the singleton persists between level loads
		DontDestroyOnLoad(gameObject);
	}

	// Methods
	public void Show() { if (m_GameObject == null) m_GameObject = gameObject; m_GameObject.SetActive(true); }
	/// <summary>
	/// Show and Hide fill in m_GameObject themselves because Awake leaves it null when it returns
	/// early.
	/// </summary>
	public void Hide() { if (m_GameObject == null) m_GameObject = gameObject; m_GameObject.SetActive(false); }

	// Accessors
	protected GameObject m_GameObject = null;
	protected Transform m_Transform = null;
}
