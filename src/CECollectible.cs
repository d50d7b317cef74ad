/*
 * A trigger pickup that reacts only to the vehicle registered through InitVehicle. On first
 * contact it notifies the track manager, hides its mesh, borrows a pooled effect from the
 * collectibles manager, and plays that effect with a sound. CECollectiblesManager then reads the
 * public flags to spin it, free the effect and deactivate it.
 */
using UnityEngine;

public class CECollectible : MonoBehaviour
{
	private const int C_SOUND_ID = 0;

	/// <summary>
	/// Shared by every collectible. While it is null, no collider matches, so nothing can be
	/// collected.
	/// </summary>
	private static GameObject s_playerVehicle;

	[SerializeField]
	public Transform m_meshTransform;

	public bool m_wasCollected;

	public bool m_wasDeactivated;

	public bool m_isVisible;

	public ParticleSystem m_collectedFX;

	[System.NonSerialized]
	public float m_collectedTime = -1f;

	private void OnDestroy()
	{
		m_meshTransform = null;
		m_collectedFX = null;
	}

	private void OnTriggerEnter(Collider other)
	{
		if (other.gameObject == s_playerVehicle && !m_wasCollected)
		{
			Singleton<CETrackManager>.Instance.OnCollectibleCollected();
			m_meshTransform.GetComponent<Renderer>().enabled = false;
			m_wasCollected = true;
			CECollectiblesManager collectiblesManager = Singleton<CECollectiblesManager>.Instance;
			m_collectedFX = collectiblesManager.GetCollectedFx();
			// With no effect, the item stays collected but plays no sound and keeps
			// m_collectedTime at -1.
			if (m_collectedFX != null)
			{
				Transform fxTransform = m_collectedFX.transform;
				fxTransform.parent = m_meshTransform;
				fxTransform.localPosition = collectiblesManager.m_fxOffset;
				fxTransform.localRotation = Quaternion.identity;
				m_collectedTime = Time.time;
				m_collectedFX.Play(true);
				Singleton<CESoundManager>.Instance.PlaySound(C_SOUND_ID);
			}
		}
	}

	public static void StopCollection()
	{
		s_playerVehicle = null;
	}

	public static void InitVehicle(GameObject playerVehicle)
	{
		s_playerVehicle = playerVehicle;
	}
}
