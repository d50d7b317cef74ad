using UnityEngine;

/// <summary>
/// Slipstream effect shown while a vehicle is aspired by the one ahead.
/// </summary>
public class CEAspirationFX : MonoBehaviour
{
	[SerializeField]
	private ParticleSystem[] m_particles;

	[System.NonSerialized]
	public bool m_isPlaying;

	public void Play()
	{
		for (int i = 0; i < m_particles.Length; ++i)
		{
			m_particles[i].Play();
		}
		m_isPlaying = true;
	}

	public void Stop()
	{
		for (int i = 0; i < m_particles.Length; ++i)
		{
			m_particles[i].Stop();
		}
		m_isPlaying = false;
	}
}
