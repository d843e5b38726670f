/*
 * Keeps this object at a fixed distance from a target while letting it trail at whatever angle it
 * has drifted to, and turns it to face the target.
 */
using UnityEngine;

public class FollowGameObject : MonoBehaviour 
{
	public Transform followGameObject;
	public float height = 1;
	public float distance;
	
	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
		Vector3 pos = new Vector3(0, height, 0);
		// The offset is measured from a point height units above the target and then normalized,
		// so multiplying by distance below keeps the object on a sphere of that radius around the
		// point.
		Vector3 direction = transform.localPosition - pos - followGameObject.localPosition;
		direction.Normalize();
		
		transform.localPosition = followGameObject.localPosition + (direction * distance) + pos;
		// Looks along the reversed offset, toward the raised point.
		transform.localRotation = Quaternion.LookRotation(-direction);
	}
	
	/// <summary>
	/// Copies the target's rotation and places the object distance units along the target's forward
	/// axis, raised by height.
	/// </summary>
	public void SetInitialPositionAndOrientation (){
		if(followGameObject != null){
			transform.localRotation = followGameObject.localRotation;
			transform.localPosition = followGameObject.localPosition;
			transform.localPosition += followGameObject.forward * distance + new Vector3(0, height, 0);
		}
	}
}
