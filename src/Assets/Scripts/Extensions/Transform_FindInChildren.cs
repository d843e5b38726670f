using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class Transform_FindInChildren {
	/// <summary>
	/// The source itself is never matched. Transform.Find checks its direct children first, then
	/// each child's subtree is searched in order. The first hit is returned, or null when nothing
	/// matches.
	/// </summary>
	public static Transform FindInChildren(this Transform source, string name) {
		Transform found = source.Find(name);

		if (found == null) { // recurse on each child
			for (int i = 0; i < source.childCount; i++) {
				found = source.GetChild(i).FindInChildren(name);

				if (found != null) { // exit if we've found it
					return found;
				}
			}
		}

		return found; // return reference to name transform if we've found it or null otherwise.
	}

	public static Transform[] FindManyInChildren(this Transform source, string name) {
		List<Transform> found = new List<Transform>(8);
		source.FindManyInChildren(name, ref found);

		return found.ToArray();
	}

	public static T[] FindManyComponentsInChildren<T>(this Transform source, string name) where T : Component {
		return Transform_FindInChildren.GetArrayComponents<T>(source.FindManyInChildren(name));
	}

	/// <summary>
	/// Each entry is the first T on that transform or its descendants, inactive ones included. If a
	/// transform has no T anywhere below it, indexing [0] throws.
	/// </summary>
	public static T[] GetArrayComponents<T>(Transform[] trans) where T : Component {
		T[] components = new T[trans.Length];

		for (int i = 0; i < trans.Length; i++) {
			components[i] = trans[i].GetComponentsInChildren<T>(true)[0];
		}

		return components;
	}

	// same recursion, but each time a name is found it is added to the List. Therefore will use List over Stack in that case :)
	public static void FindManyInChildren(this Transform source, string name, ref List<Transform> found) {
		for (int i = 0; i < source.childCount; i++) {
			if (source.GetChild(i).name == name) {
				found.Add(source.GetChild(i));
			}

			source.GetChild(i).FindManyInChildren(name, ref found);
		}
	}
}
