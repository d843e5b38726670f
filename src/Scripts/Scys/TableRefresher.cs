/*
 * Forces the sibling UITable to reposition every frame, fetching the table on first use.
 */
using UnityEngine;

[RequireComponent(typeof(UITable))]
public class TableRefresher : MonoBehaviour
{
	private UITable m_Table;

	private void Update()
	{
		if (m_Table == null)
		{
			m_Table = GetComponent<UITable>();
		}
		m_Table.repositionNow = true;
	}
}
