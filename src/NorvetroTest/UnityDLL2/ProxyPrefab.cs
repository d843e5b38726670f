/*
 * Component holding only a prefab reference, flagged to run in edit mode too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ProxyPrefab : MonoBehaviour
{
	public GameObject prefab;
}
