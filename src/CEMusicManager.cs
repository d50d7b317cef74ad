/*
 * Keeps a single AudioSource that switches between a menu track and a game track. PlayMusic swaps
 * the clip only when it differs from the current one. Each scene load picks a track by whether the
 * scene index falls in the menu range.
 */
using UnityEngine;

public class CEMusicManager : Singleton<CEMusicManager>
{
    [SerializeField]
    private AudioClip m_menuMusic;
    public int m_lowerMenuSceneIndex;
    [SerializeField]
    private AudioClip m_gameMusic;
    public int m_higherMenuSceneIndex = 1;
    [SerializeField]
    private AudioSource m_audioSource;

    /// <summary>
    /// Adds a source only when none was assigned in the inspector.
    /// </summary>
    public override void InitializeComponent()
    {
        if (m_audioSource == null)
        {
            m_audioSource = gameObject.AddComponent<AudioSource>();
        }

    }

    public void PlayMusic(bool playGameMusic, bool bIsLooping=true)
    {
        if (playGameMusic)
        {
            // Skips the call when this clip is already set, so the track does not restart, and
            // keeps the current clip when the game track is null. In the skipped case bIsLooping
            // is not applied.
            if (m_audioSource.clip != m_gameMusic && m_gameMusic!=null)
            {
                m_audioSource.Stop();
                m_audioSource.clip = m_gameMusic;
                m_audioSource.loop = bIsLooping;
                m_audioSource.Play();
            }
        }
        else
        {
            if (m_audioSource.clip != m_menuMusic && m_menuMusic!= null)
            {
                m_audioSource.Stop();
                m_audioSource.clip = m_menuMusic;
                m_audioSource.loop = bIsLooping;
                m_audioSource.Play();
            }
        }
    }

	public bool IsPlaying()
	{
		return m_audioSource.isPlaying;
	}

    public void Stop()
    {
        m_audioSource.Stop();
    }

    /////////////////////////////
    // PRIVATE
    //
    private void OnLevelWasLoaded(int level)
    {
        // The range is inclusive. With lower 0 and higher 1, scenes 0 and 1 get menu music and
        // scene 2 gets game music.
        if (level <= m_higherMenuSceneIndex && level >= m_lowerMenuSceneIndex)
        {
            PlayMusic(false, true);
        }
        else
        {
            PlayMusic(true, true);
        }
    }
}
