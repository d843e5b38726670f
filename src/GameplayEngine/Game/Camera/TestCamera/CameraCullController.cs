/*
 * When overdraw is enabled, sets the camera's field of view to preCullFOV before culling, so
 * objects outside the normal view pass frustum culling. When OnWillRenderObject is reached, it
 * restores the cached value and resets the camera matrices; the helper script forwards this call
 * from another object.
 */
using UnityEngine;

internal class CameraCullController : SingletonMonoBehaviour<CameraCullController> {

	[SerializeField]
	private bool m_EnableOverdraw = false;
	private Camera m_MainCamera;
	
	public float preCullFOV = 179.0f;
	
	public bool EnableOverdraw
	{
		set{ m_EnableOverdraw = value; }

	}
	
	// Use this for initialization
	public void Start () {
		m_MainCamera = this.GetComponent<Camera>();
	}
	
	public void OnPreCull()
	{
		if(m_EnableOverdraw)
		{
			// The normal field of view is cached so it can be restored after culling.
			_fovCache = m_MainCamera.fieldOfView;
			m_MainCamera.fieldOfView = preCullFOV;
		}
	}
	
	// Called by script on the spilit point game obj
	public void OnWillRenderObject()
	{
		if(m_EnableOverdraw)
		{
			m_MainCamera.fieldOfView = _fovCache;
			// The matrices are reset so the camera rebuilds them from the restored field of view.
			m_MainCamera.ResetWorldToCameraMatrix();
			m_MainCamera.ResetProjectionMatrix();
		}
		
	}
		
	private float _fovCache;
}
