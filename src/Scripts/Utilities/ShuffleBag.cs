/*
 * Returns the array's items in random order, each once per round, reordering the given array in
 * place.
 */
using System;

public class ShuffleBag<T>
{
	private System.Random m_random;
	private T[] m_bag;
	private int m_cursor = -1;
	
	public ShuffleBag(params T[] array)
	{
		m_random = new System.Random();
		m_bag = array;
		m_cursor = m_bag.Length - 1;
	}
	
	public T Next ()
	{
		// With one item left, that item sits in slot 0, and the cursor resets for a new round.
		if (m_cursor < 1)
		{
			m_cursor = (m_bag.Length -1);
			return m_bag[0];
		}
		
		int next = m_random.Next (0, m_cursor + 1);
		T temp = m_bag[next];
		m_bag[next] = m_bag[m_cursor];
		m_bag[m_cursor] = temp;
		m_cursor--;
		return temp;
	}
}
