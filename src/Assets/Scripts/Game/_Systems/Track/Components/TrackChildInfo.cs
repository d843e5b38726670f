/*
 * Tags a GameObject with a public ignore flag, off by default.
 */
using UnityEngine;

public class TrackChildInfo : MonoBehaviour {

	public bool ignore = false;
}
