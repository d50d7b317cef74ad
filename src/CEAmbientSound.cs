/*
 * Plays the clip of each ambient sound object again and again, with a random silence between
 * plays, and lets static calls pause, resume or drop every registered sound at once. Start
 * registers the component in the shared static list and then runs as an endless coroutine.
 * StopAmbientSounds and ResumeAmbientSounds set m_isPaused, which the coroutine reads after each
 * wait. OnTrackEnd pauses every registered sound and then empties the list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CEAmbientSound : MonoBehaviour
{
    public static List<CEAmbientSound> s_ambientSounds;

    [System.NonSerialized]
    public AudioSource  m_audioSource;
    [System.NonSerialized]
    public bool m_isPaused;
  
    /// <summary>
    /// Base wait, in seconds, that the random factor in Start multiplies.
    /// </summary>
    public float m_soundSilentDuration = 1.0f;   // Duration to wait before playing
    /// <summary>
    /// Upper bound of that random factor. With the defaults, each wait falls between 1 × 1.0 = 1 s
    /// and 1 × 4.0 = 4 s.
    /// </summary>
    public float m_frequencyMaxVariation = 4.0f; // Causal part of the following playings

    // Use this for initialization
    IEnumerator Start() 
    {
        m_audioSource = GetComponent<AudioSource>();
        AddAmbientSound(this);

        //  Play sound at a causal frequence
        while (true)
        {
            yield return new WaitForSeconds(m_soundSilentDuration * Random.Range(1.0f, m_frequencyMaxVariation));
            // The flag is checked only after the wait, so a sound paused mid-wait stays silent but
            // its loop keeps running.
            if (!m_isPaused)
            {
                m_audioSource.Play();
                while (m_audioSource.isPlaying)
                {
                    // Polls at 1.5 times the clip length, so the next silent wait starts only
                    // after the clip has ended.
                    yield return new WaitForSeconds(m_audioSource.clip.length * 1.5f);
                }
            }
        }
    }

    void OnDestroy() 
    {
        m_audioSource = null;
        if (s_ambientSounds != null)
        {
            s_ambientSounds.Remove(this);
        }
    }

    public static void OnTrackEnd()
    {
        if (s_ambientSounds != null)
        {
            // Pausing must come before Clear, since after it the list no longer reaches these
            // sources.
            StopAmbientSounds();
            s_ambientSounds.Clear();
        }
    }

    public static void AddAmbientSound(CEAmbientSound newSound)
    {
        if (s_ambientSounds == null)
        {
            s_ambientSounds = new List<CEAmbientSound>();
        }
        s_ambientSounds.Add(newSound);
    }

    public static void StopAmbientSounds()
    {
        if (s_ambientSounds == null)
        {
            return;
        }
        for (int cpt = 0; cpt < s_ambientSounds.Count; ++cpt)
        {
            s_ambientSounds[cpt].m_audioSource.Pause();
            s_ambientSounds[cpt].m_isPaused = true;
        }
    }

    public static void ResumeAmbientSounds()
    {
        if (s_ambientSounds == null)
        {
            return;
        }
        for (int cpt = 0; cpt < s_ambientSounds.Count; ++cpt)
        {
            // Calls Play on every registered source, including those that were waiting between
            // plays.
            s_ambientSounds[cpt].m_audioSource.Play();
            s_ambientSounds[cpt].m_isPaused = false;
        }
    }
}
