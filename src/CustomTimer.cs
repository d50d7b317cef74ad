/*
 * Counts down to an end time measured on Time.time. When the timer resumes, the end time moves
 * forward by the paused span. A new timer starts paused, so IsFinished stays false until Start is
 * called.
 */
using UnityEngine;

public class CustomTimer
{
    float m_beginTime;
    float m_endTime;
    float m_pausedTime;
    bool m_paused = true;

    public CustomTimer()
    {

    }

    public void Start(float time)
    {
        m_beginTime = Time.time;
        m_endTime = Time.time + time;
        m_paused = false;
    }

    public void Pause()
    {
        if (!m_paused)
        {
            m_pausedTime = Time.time;
            m_paused = true;
        }
    }

    public void Continue()
    {
        if (m_paused)
        {
            // For example, end 10, paused at 4 and continued at 7 gives a new end of 13.
            m_endTime += Time.time - m_pausedTime;
            m_paused = false;
        }
    }

    /// <summary>
    /// Counts from Start including any paused spans.
    /// </summary>
    public float GetElapsedTime()
    {
        return Time.time - m_beginTime;
    }

    public bool IsFinished()
    {
        if (!m_paused && Time.time > m_endTime)
        {
            return true;
        }
        return false;
    }

    public float getEndTime()
    {
        return m_endTime;
    }

    public float getRemainingTime()
    {
        // Goes negative once the end time has passed and keeps falling while the timer is paused.
        return m_endTime - Time.time;
    }

    public bool IsPaused()
    {
        return m_paused;
    }
}
