using UnityEngine;

// Templated class for easy implementation of object pool
public abstract class TObjectPool<T> : ObjectPool
{
	public TObjectPool() { }
	public TObjectPool(int size) : base(size) {}

	/// <summary>
	/// Hides the base Allocate; the cast of a null from an empty pool yields default(T) only for
	/// reference types.
	/// </summary>
	public T Allocate()
	{
        return (T)base.Allocate();
	}
}
