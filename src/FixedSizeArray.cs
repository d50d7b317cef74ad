/*
 * Fixed-capacity array with a live count. Items occupy slots 0 to count-1, and emptied slots are
 * reset to the default value so they hold no reference. Adding past capacity is silently ignored,
 * and reads out of range return the default instead of throwing.
 */
using UnityEngine;

public class FixedSizeArray<T>
{
	private T[] 	m_contents;
	private int		m_iCount;
	
	public FixedSizeArray(int size)
	{
		m_contents = new T[size];
		m_iCount = 0;
	}
	
	public void Add(T objectToAdd)
	{
		if (m_iCount < m_contents.Length)
		{
			m_contents[m_iCount] = objectToAdd;
			++m_iCount;
		}
	}
	
	/// <summary>
	/// Keeps order by shifting later items down; removing index 1 from [a,b,c,d] gives [a,c,d].
	/// </summary>
	public void RemoveWithShifting(int index)
	{
		if (index < m_iCount)
		{
			for (int i = index; i < m_iCount; ++i)
			{
				if (i + 1 < m_contents.Length && i + 1 < m_iCount)
					m_contents[i] = m_contents[i + 1];
				else
					m_contents[i] = default(T);
			}
			--m_iCount;
		}
	}
	
	
	/// <summary>
	/// Faster but reorders, since the last item fills the gap; removing index 1 from [a,b,c,d]
	/// gives [a,d,c].
	/// </summary>
	public void Remove(int index)
	{
		if (index < m_iCount)
		{
			// Put the object to remove at the end
			SwapWithLast(index);
			
			// Delete it
			m_contents[m_iCount - 1] = default(T);
			--m_iCount;
		}
	}
	
	public T RemoveLast()
	{
		T objectToReturn = default(T);
		if (m_iCount > 0)
		{
			objectToReturn = m_contents[m_iCount - 1];
			// Delete it
			m_contents[m_iCount - 1] = default(T);
			--m_iCount;
		}
		
		return objectToReturn;
	}
	
	// Quick access
	public void SwapWithLast(int index)
	{
		// Does nothing when the index is already the last slot.
		if (m_iCount > 0 && index < m_iCount - 1)
		{
			T tSwapBuffer = m_contents[m_iCount - 1];
			m_contents[m_iCount - 1] = m_contents[index];
			m_contents[index] = tSwapBuffer;
		}
	}
	
	// Accurate access
	public void Swap(int index1, int index2)
	{
		if (m_iCount > 0 && index1 < m_iCount && index2 < m_iCount && index1 != index2)
		{
			T tSwapBuffer = m_contents[index2];
			m_contents[index2] = m_contents[index1];
			m_contents[index1] = tSwapBuffer;
		}
	}
	
	/// <summary>
	/// Only replaces existing items; it cannot grow the count.
	/// </summary>
	public void Set(int index, T objectToSet)
	{
		if (index < m_iCount)
		{
			m_contents[index] = objectToSet;
		}
	}
	
	public void Clear()
	{
		for (int i = 0; i < m_iCount; ++i)
		{
			m_contents[i] = default(T);
		}
		m_iCount = 0;
	}
	
	// Get the object at index
	public T Get(int index)
	{
		T objectToReturn = default(T);
		if (index < m_iCount && index >= 0)
			objectToReturn = m_contents[index];
		
		return objectToReturn;
	}
	
	/// <summary>
	/// Linear search with Equals; returns the first matching index, or -1 when there is none.
	/// </summary>
	public int find(T objectToFind)
	{
		int index = -1;
		
		for (int i = 0; i < m_iCount; ++i)
		{
			if (m_contents[i].Equals(objectToFind))
			{
				index = i;
				break;
			}
		}
		return index;
	}
	
	public int GetCount()
	{
		return m_iCount;
	}
	
	public int GetCapacity()
	{
		return m_contents.Length;
	}	
}
