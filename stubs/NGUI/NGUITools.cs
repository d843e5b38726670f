// Stand-in for NGUI's NGUITools (outside code, not served): adding a child object on the engine stand-in's object model.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public static class NGUITools
{
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject lChild = Object.Instantiate(prefab, parent.transform);
        lChild.transform.localPosition = Vector3.zero;
        lChild.transform.localRotation = Quaternion.identity;
        lChild.transform.localScale = Vector3.one;
        lChild.layer = parent.layer;
        return lChild;
    }

    // The children that a grid or table places, ordered by name (equal names keep their order).
    internal static List<Transform> SortedChildren(Transform pParent, bool pHideInactive)
    {
        List<Transform> lChildren = new List<Transform>();
        foreach (Transform lChild in pParent)
        {
            if (!pHideInactive || lChild.gameObject.activeSelf)
            {
                lChildren.Add(lChild);
            }
        }
        List<Transform> lSorted = new List<Transform>(lChildren);
        lSorted.Sort((lA, lB) =>
        {
            int lOrder = string.CompareOrdinal(lA.name, lB.name);
            return lOrder != 0 ? lOrder : lChildren.IndexOf(lA).CompareTo(lChildren.IndexOf(lB));
        });
        return lSorted;
    }
}
