using UnityEngine;
using System.Collections;

/**
 * Class to display a race countdown.
 */
public class CEFxRaceCountDown : CEIRaceCountDown
{
	/**
	 * Array of particles.
	 */
	[SerializeField]
	private ParticleSystem[] m_particles;
	/**
	 * Time between an appearance of particles.
	 */
	[SerializeField]
	private float m_delayBetweenFx = 1.0f;

	/**
	 * Called when the component is destroyed.
	 */
	private void OnDestroy()
	{
		if (m_particles != null)
		{
			System.Array.Clear(m_particles, 0, m_particles.Length);
			m_particles = null;
		}
		// Stops PlayParticles so it cannot touch the cleared array after destruction.
		StopAllCoroutines();
	}

	/**
	 * Start countdown.
	 */
	public override void StartCountDown(float delay)
	{
		m_isStarted = true;
		StartCoroutine(PlayParticles(delay));
	}

	/**
	 * Play particles.
	 */
	private IEnumerator PlayParticles(float delay)
	{
		// At least four particle systems are required. Each one plays m_delayBetweenFx after the
		// previous one, following the initial delay.
		yield return new WaitForSeconds(delay);
		m_particles[0].Play();
		yield return new WaitForSeconds(m_delayBetweenFx);
		m_particles[1].Play();
		yield return new WaitForSeconds(m_delayBetweenFx);
		m_particles[2].Play();
		yield return new WaitForSeconds(m_delayBetweenFx);
		m_particles[3].Play();
	}
}
