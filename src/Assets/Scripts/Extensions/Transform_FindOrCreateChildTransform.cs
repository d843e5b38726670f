using UnityEngine;

//Provides an extension to Transform to find or create paths on demand.
public static class Transform_FindOrCreateChildTransform
{
	/// <summary>
	/// Walks a path such as "a/b/c" below source, creating any missing segment, and returns the
	/// last one. The path must not be empty. Only one leading '/' is removed per level.
	/// </summary>
	public static Transform FindOrCreateChildTransform(this Transform source, string path) {
		//Remove any seps at the start of the string.
		if(path[0] == '/')
			path = path.Substring(1).Trim();

		//get the index of the next path Sep.
		int index = path.IndexOf('/');
		string head, tail;

		//if it's the last path element then
		if(index == -1)  {
			head = path;
			tail = "";
		} else {
			//otherwise split it.
			head = path.Substring(0, index);
			// The tail keeps its leading '/', which the recursive call strips.
			tail = path.Substring(index);
		}

		//Find the next transform.
		Transform next = source.Find(head);

		//If it's null, create it.
		if(next == null) {
			// A new node gets an identity local transform so it sits exactly on its parent.
			next = new GameObject(head).transform;
			next.parent = source.transform;
			next.transform.localPosition = Vector3.zero;
			next.transform.localRotation = Quaternion.identity;
			next.transform.localScale = Vector3.one;
		}

		//If the string isn't empty, recurse.  Otherwise return.
		if(!string.IsNullOrEmpty(tail))
			return next.FindOrCreateChildTransform(tail);
		else
			return next;
	}
}
