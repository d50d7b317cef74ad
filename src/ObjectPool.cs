using UnityEngine;

/// <summary>
/// Pool of pre-created objects; objects are taken from the end and put back with Release.
/// </summary>
public abstract class ObjectPool
{
	protected const int C_DEFAULT_SIZE = 32;
	
	protected FixedSizeArray<System.Object> 		m_availableObjects;
	protected int									m_iSize;
	
	public ObjectPool() {}
	/// <summary>
	/// The size argument is ignored; subclasses must call SetSize before using the pool.
	/// </summary>
	public ObjectPool(int size) {}
	
	protected System.Object Allocate()
	{
		// Returns null when the pool is exhausted.
		return m_availableObjects.RemoveLast();
	}
	
	// Release an object and add it back to the available pool of objects
	public virtual void Release(System.Object entry)
	{
		// Releases past capacity are dropped by the array.
		m_availableObjects.Add(entry);
	}
	
	public int GetAllocatedCount()
	{
		// Counts objects handed out, e.g. capacity 32 with 30 available gives 2.
		return m_availableObjects.GetCapacity() - m_availableObjects.GetCount();
	}
	
	protected void SetSize(int size)
	{
		m_iSize = size;
		// Fill runs after the array exists, so Fill implementations can add into it.
		m_availableObjects = new FixedSizeArray<System.Object>(m_iSize);
        Fill();
	}
	
	// Fill the pool with new objects
    protected abstract void Fill(); // Template Method
	
	protected FixedSizeArray<System.Object> GetAvailables()
	{
		return m_availableObjects;
	}
	
	public int GetSize()
	{
		return m_iSize;
	}
}
