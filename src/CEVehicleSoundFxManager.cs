/*
 * Plays vehicle effect sounds through a small ring of spatial AudioSources created on first use,
 * with clips loaded lazily from Resources by name. Each slot records whether the sound last
 * started on it may be cut off. PlaySound scans the slots for a free one and returns whether
 * anything started. Enable turns off new playback without touching sounds already playing.
 */
using UnityEngine;

public class CEVehicleSoundFxManager : FlashReadyMonoBehaviour
{
    [SerializeField]
    private AudioClip[] m_sounds;

    [SerializeField]
    private string[] m_soundName;

    [SerializeField]
    private float[] m_soundVolumes;

    [SerializeField]
    private int m_maxSourcesCnt = 2;

    /// <summary>
    /// Has the same length as m_sources and is set per slot when a sound starts.
    /// </summary>
    private bool[] m_canBeInterrupt;
    private AudioSource[] m_sources;

    private int m_lastSourcePlaying;

    /// <summary>
    /// When false, PlaySound refuses all requests. Sounds that are already playing keep going.
    /// </summary>
    private bool m_enabled = true;

    public override void InitializeComponent()
    {
        m_sources = new AudioSource[m_maxSourcesCnt];
        m_canBeInterrupt = new bool[m_sources.Length];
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

    public bool PlaySound(int soundIdx, bool canBeInterrupt = true, float pitch = 1.0f)
    {
        if (!m_enabled)
        {
            return false;
        }

        if (soundIdx > (m_sounds.Length - 1))
        {
            return false;
        }

        if (m_sounds[soundIdx] == null)
        {
            m_sounds[soundIdx] = Resources.Load<AudioClip>(m_soundName[soundIdx]);
        }

        if (m_sources[m_lastSourcePlaying] == null)
        {
            m_sources[m_lastSourcePlaying] = gameObject.AddComponent<AudioSource>();
            m_sources[m_lastSourcePlaying].spatialBlend = 0.9f;
        }

        bool isStarting = false;

        // Find First available audio source
        if (m_sources[m_lastSourcePlaying].isPlaying)
        {
            // Checks each slot once, taking the first empty, idle or interruptible one; if none is
            // found nothing plays and false is returned.
            for (int i = 0; i < m_sources.Length; ++i)
            {
                // The scan starts at the next slot and checks the current slot last. For example,
                // with 2 slots and slot 0 current, the order is 1 then 0, so the current slot is
                // taken only when every other slot is busy. If nothing is found after n steps, the
                // index is back where it began.
                m_lastSourcePlaying = (m_lastSourcePlaying + 1) % m_sources.Length;
                // An interruptible sound still playing is cut off.
                if (m_sources[m_lastSourcePlaying] == null || !m_sources[m_lastSourcePlaying].isPlaying || m_canBeInterrupt[m_lastSourcePlaying])
                {
                    isStarting = true;
                    break;
                }
            }

            // An empty slot chosen by the scan gets its source here.
            if (m_sources[m_lastSourcePlaying] == null)
            {
                m_sources[m_lastSourcePlaying] = gameObject.AddComponent<AudioSource>();
            }
        }
        else
        {
            isStarting = true;
        }

        if (isStarting)
        {
            m_sources[m_lastSourcePlaying].clip = m_sounds[soundIdx];
			m_sources[m_lastSourcePlaying].volume = m_soundVolumes[soundIdx];
            m_sources[m_lastSourcePlaying].pitch = pitch;
			m_sources[m_lastSourcePlaying].Play();
            // Recorded after Play, so later calls know whether this slot may be taken over.
            m_canBeInterrupt[m_lastSourcePlaying] = canBeInterrupt;
        }

        return isStarting;
    }

    /// <summary>
    /// Does not stop or mute sounds already playing.
    /// </summary>
    public void Enable(bool enable)
    {
        m_enabled = enable;
    }


}
