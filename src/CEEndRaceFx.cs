using UnityEngine;

/**
 * Class to display a fireworks after race.
 */
public class CEEndRaceFx : Singleton<CEEndRaceFx> 
{
	/**
	 * Array of particles to play at game finish.
	 */
	[SerializeField]
	private ParticleSystem[] m_fx;
	/**
	 * Different clips to play.
	 */
	[SerializeField]
	private AudioClip[] m_soundClips;
	/**
	 * Different volumes.
	 */
	[SerializeField]
	private float[] m_soundVolumes;

	/**
	 * Init.
	 */
	public override void InitializeComponent()
	{
		
	}
	
	/**
	 * Destroy the component.
	 */
	private void OnDestroy () 
	{
		if (m_fx != null)
		{
			System.Array.Clear(m_fx, 0, m_fx.Length);
			m_fx = null;
		}
		if (m_soundClips != null)
		{
			System.Array.Clear(m_soundClips, 0, m_soundClips.Length);
			m_soundClips = null;
		}
		m_soundVolumes = null;
	}

	/**
	 * Display the FX.
	 */
	public void Play()
	{
		// Play sounds.
		for (int soundIdx = 0; soundIdx < m_soundClips.Length; ++soundIdx)
		{
			// Each call adds new AudioSource components, one per clip, so repeated calls stack
			// more sources.
			AudioSource audioSource = gameObject.AddComponent<AudioSource>();
			audioSource.clip = m_soundClips[soundIdx];
			// m_soundVolumes must be at least as long as m_soundClips, because it is indexed in
			// parallel.
			audioSource.volume = m_soundVolumes[soundIdx];
			audioSource.Play();
		}
		// Play FX.
		for (int particleIdx = 0; particleIdx < m_fx.Length; ++particleIdx)
		{
			m_fx[particleIdx].Play(true);
		}
	}
}
