/*
 * Gives each derived component type T one static Instance, which the first Awake of that type sets
 * and which is kept across scene loads. Later duplicates log a warning and stay unregistered, and
 * Instance stays null until an Awake has run.
 */
using System;
using UnityEngine;

public class SingletonMonoBehaviour<T> : MonoBehaviour where T : SingletonMonoBehaviour<T>
{
	private static T m_Instance;

	public static T Instance
	{
		get
		{
			return SingletonMonoBehaviour<T>.m_Instance;
		}
	}

	public static string PrefabPath
	{
		get;
		private set;
	}

	protected UnityEngine.GameObject m_GameObject;

	protected UnityEngine.Transform m_Transform;

	protected static void SetPrefabPath(string lPath)
	{
		SingletonMonoBehaviour<T>.PrefabPath = lPath;
	}

	public static T GetInstanceOrPrefab(string lPrefabPath)
	{
		return SingletonMonoBehaviour<T>.m_Instance;
	}

	public virtual void Awake()
	{
		// Duplicates are only skipped, not destroyed, so their m_Transform and m_GameObject stay
		// null.
		if (null != SingletonMonoBehaviour<T>.m_Instance && this as T != SingletonMonoBehaviour<T>.m_Instance) {
			UnityEngine.Debug.LogWarning(string.Format("[Singleton]{0}.Awake DEFINED", base.GetType().Name));
			return;
		}
		SingletonMonoBehaviour<T>.m_Instance = (this as T);
		this.m_Transform = base.transform;
		this.m_GameObject = base.gameObject;
		UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
	}
}
