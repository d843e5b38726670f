/*
 * Walks up the parent chain from self's parent; a null target counts as an ancestor of anything.
 */
using UnityEngine;

public static class FFTransformExtensions {
	public static bool IsDescendantOf(this Transform self, Transform target) {
		if (target == null) {
			return true;
		}
		Transform currentParent = self.parent;
		while (currentParent != null) {
			if (currentParent == target) {
				return true;
			}
			currentParent = currentParent.parent;
		}
		return false;
	}
}
