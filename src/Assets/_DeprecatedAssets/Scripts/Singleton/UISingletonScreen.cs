using UnityEngine;

/// <summary>
/// A UI screen that can be represented as a singleton.
/// </summary>
public class UISingletonScreen<T> : UIScreen where T : class {

	#region PRIVATE MEMBER FIELDS.
	
	static T m_Instance;
	protected GameObject m_GameObject;
	protected Transform m_Transform;
	#endregion

	#region PUBLIC PROPERTIES.

	/// <summary>
	/// Finds the first T under the UI's parent, inactive objects included. If none exists, the
	/// empty result makes the [0] index throw.
	/// </summary>
	public static T Instance {
		get {
			// Store a cache of the original UI instance, else every query adds up.
			if(m_Instance == null) {
				m_Instance = SingletonMonoBehaviour<UI>.Instance.transform.parent.GetComponentsInChildren<T>(true)[0];
			}

			return (m_Instance);		
		}
	}
	#endregion

	#region PUBLIC METHODS.
	public override void Awake(){
		base.Awake();

		// A duplicate keeps the first as Instance and skips caching its transform and
		// DontDestroyOnLoad.
		if(m_Instance != null && (this as T != m_Instance)) {
			Debug.LogWarning(string.Format("[Singleton]{0}.Awake DEFINED", this.GetType().Name));
			return;
		}
		
		// Setup the singleton.
		m_Instance = this as T;

		// Because GetComponent was an Alloc-heavy pain in the arse.
		m_Transform = transform;
		m_GameObject = gameObject;

		UnityEngine.Object.DontDestroyOnLoad(this.gameObject);
	}
	#endregion
}
