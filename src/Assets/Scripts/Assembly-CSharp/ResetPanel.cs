/*
 * On enable, sends ResetToBeginning, PlayForward and Reset, in that order, to this object's
 * components, or to its whole hierarchy if m_IncludeChildren is set. DontRequireReceiver lets
 * objects without these methods be skipped.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Tween/Reset Panel")]
public class ResetPanel : MonoBehaviour {
	public bool		m_IncludeChildren = true;

	void OnEnable() 
	{
		if ( m_IncludeChildren )
		{
			BroadcastMessage("ResetToBeginning", SendMessageOptions.DontRequireReceiver);
			BroadcastMessage("PlayForward", SendMessageOptions.DontRequireReceiver);
			BroadcastMessage("Reset", SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			SendMessage("ResetToBeginning", SendMessageOptions.DontRequireReceiver);
			SendMessage("PlayForward", SendMessageOptions.DontRequireReceiver);
			SendMessage("Reset", SendMessageOptions.DontRequireReceiver);
		}
	}

	void OnDisable()
	{
	}
}
