/*
 * Component holding a free-text note edited in a multi-line inspector field.
 */
using UnityEngine;

public class Note : MonoBehaviour {
	[MultilineAttribute]
	public string note;
}
