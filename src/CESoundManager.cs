/*
 * Plays one-shot interface sounds through a small ring of AudioSources that are created on first
 * use. Clips missing from m_sounds are loaded from Resources by the name at the same index.
 * m_sounds, m_soundName and m_soundVolumes are indexed together, and InitializeComponent must run
 * before PlaySound so that the source array exists.
 */
using UnityEngine;

public class CESoundManager : Singleton<CESoundManager>
{
    public enum SoundType { OBJECTIVE_MONEY = 0, MONEY_EARNED = 1 }
    [SerializeField]
    private AudioClip[] m_sounds;

    [SerializeField]
    private string[] m_soundName;

    private AudioSource[] m_sources;

    [SerializeField]
    private float[] m_soundVolumes;

    [SerializeField]
    private int m_maxSourcesCnt = 5;

    private int m_lastSourcePlaying;

    public override void InitializeComponent()
    {
        m_sources = new AudioSource[m_maxSourcesCnt];
    }

    void OnDestroy()
    {
        if (m_sounds != null)
        {
            System.Array.Clear(m_sounds, 0, m_sounds.Length);
            m_sounds = null;
        }

        if (m_sources != null)
        {
            System.Array.Clear(m_sources, 0, m_sources.Length);
            m_sources = null;
        }

        m_soundName = null;

        m_soundVolumes = null;
    }

    public bool PlaySound(int soundIdx)
    {
        // An index past the end returns false and plays nothing.
        if (soundIdx > (m_sounds.Length -1 ))
        {
            return false;
        }
        if (m_sounds[soundIdx] == null)
        {
            // The clip is loaded once and cached in m_sounds for later calls.
            m_sounds[soundIdx] = Resources.Load<AudioClip>(m_soundName[soundIdx]);
        }

        if (m_sources[m_lastSourcePlaying] == null)
        {
            m_sources[m_lastSourcePlaying] = gameObject.AddComponent<AudioSource>();
        }
    
        // Find First available audio source
        if (m_sources[m_lastSourcePlaying].isPlaying )
        {
            // Moves on to just one next slot, wrapping around. For example, with 5 slots a busy
            // slot 4 hands over to slot 0. The new slot is used even if it is still playing, and
            // Play then restarts it with the new clip.
            m_lastSourcePlaying = (m_lastSourcePlaying + 1) % m_sources.Length;
            if (m_sources[m_lastSourcePlaying] == null)
            {
                m_sources[m_lastSourcePlaying] = gameObject.AddComponent<AudioSource>();
            }       
        }
  
        m_sources[m_lastSourcePlaying].clip= m_sounds[soundIdx];
        m_sources[m_lastSourcePlaying].volume = m_soundVolumes[soundIdx];
        m_sources[m_lastSourcePlaying].Play();
        return true;    
    }


}
