/*
 * Forwards this object's OnWillRenderObject callback to the CameraCullController on itself or a
 * parent, looked up once in Awake.
 */
using UnityEngine;

public class CameraCullHackScript : MonoBehaviour {
	
	private CameraCullController parentController;
	// Use this for initialization
	void Awake () 
	{
		this.parentController = this.gameObject.GetComponentInParent<CameraCullController>();
	}
	
	public void OnWillRenderObject()
	{
		parentController.OnWillRenderObject();
	}
}
