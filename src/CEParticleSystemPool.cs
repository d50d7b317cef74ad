/*
 * Pool of particle systems that Fill creates as instances of the constructor's prefab. Destroy
 * clears the list of available entries and drops it, so the pool cannot be used after that.
 */
using UnityEngine;

public class CEParticleSystemPool : TObjectPool<ParticleSystem>
{
	private GameObject m_particleSystemPrefab;

	public CEParticleSystemPool(int size, GameObject prefab)
		: base(size)
	{
		m_particleSystemPrefab = prefab;
		SetSize(size);
	}

	protected override void Fill()
	{
		for (int i = 0; i < GetSize(); i++)
		{
			m_availableObjects.Add(Object.Instantiate(m_particleSystemPrefab).GetComponent<ParticleSystem>());
		}
	}

	public override void Release(object entry)
	{
		base.Release(entry);
	}

	public void Destroy()
	{
		m_availableObjects.Clear();
		m_availableObjects = null;
	}
}
