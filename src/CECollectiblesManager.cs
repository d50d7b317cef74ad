/*
 * Spawns one collectible at each configured position, using the first prefab name from the game
 * manager. Every frame it spins each visible, uncollected collectible by one shared angle. Pickup
 * effects are recycled through a pool of 40 particle systems. LoadCollectiblePrefabs must run
 * before Update, which loops over m_collectibles without a null check.
 */
using System;
using UnityEngine;

public class CECollectiblesManager : Singleton<CECollectiblesManager>
{
	[SerializeField]
	private Vector3[] m_collectiblePositions;

	private CECollectible[] m_collectibles;

	public GameObject m_collectibleFXPrefab;

	[SerializeField]
	private float m_rotationSpeed = 120f;

	[System.NonSerialized]
	public Vector3 m_fxOffset;

	private CEParticleSystemPool m_particleSystemPool;

	private float m_currentRotationAngle;

	private bool m_wereCollectiblesLoaded;

	public override void InitializeComponent()
	{
		m_particleSystemPool = new CEParticleSystemPool(40, m_collectibleFXPrefab);
		m_fxOffset = Vector3.up;
	}

	private void OnDestroy()
	{
		if (m_collectibles != null)
		{
			Array.Clear(m_collectibles, 0, m_collectibles.Length);
			m_collectibles = null;
		}
		m_collectibleFXPrefab = null;
		m_collectiblePositions = null;
		m_particleSystemPool.Destroy();
		m_particleSystemPool = null;
	}

	private void Update()
	{
		// At 120 degrees per second and a 0.02 s smoothed frame, the angle advances 2.4 degrees.
		// All collectibles use this same rotation.
		m_currentRotationAngle += m_rotationSpeed * Time.smoothDeltaTime;
		Quaternion rotation = Quaternion.Euler(0f, m_currentRotationAngle, 0f);
		foreach (CECollectible collectible in m_collectibles)
		{
			if (collectible.m_wasDeactivated)
			{
				continue;
			}
			if (!collectible.m_wasCollected)
			{
				if (collectible.m_isVisible)
				{
					collectible.m_meshTransform.localRotation = rotation;
				}
			}
			else if (collectible.m_collectedFX != null && (!collectible.m_collectedFX.isPlaying || Time.time - collectible.m_collectedTime > 1f))
			{
				// Runs once the effect has stopped or has been playing for more than a second. The
				// effect goes back to the pool, and m_wasDeactivated makes later frames skip this
				// entry.
				m_particleSystemPool.Release(collectible.m_collectedFX);
				collectible.gameObject.SetActive(false);
				collectible.m_wasDeactivated = true;
			}
		}
	}

	public ParticleSystem GetCollectedFx()
	{
		return m_particleSystemPool.Allocate();
	}

	public void LoadCollectiblePrefabs()
	{
		m_wereCollectiblesLoaded = true;
		// Only the first name in the list is loaded; every collectible is instantiated from that
		// one prefab.
		GameObject collectiblePrefab = Resources.Load(Singleton<CEGameManager>.Instance.m_collectiblePrefabNames[0]) as GameObject;
		m_collectibles = new CECollectible[m_collectiblePositions.Length];
		for (int i = 0; i < m_collectiblePositions.Length; i++)
		{
			m_collectibles[i] = (UnityEngine.Object.Instantiate(collectiblePrefab, m_collectiblePositions[i], Quaternion.identity) as GameObject).GetComponent<CECollectible>();
		}
	}
}
