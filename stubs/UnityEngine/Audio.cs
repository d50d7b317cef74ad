// Stand-in for the Unity engine's audio (not the engine's code): AudioSource, AudioClip, AudioListener; each sound started prints a line.
using System;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		float m_length;
		public float length { get { return m_length; } }

		/// <summary>A clip of lengthSamples / frequency seconds (the host makes its sounds with this).</summary>
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, m_length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
		}
	}

	public class AudioListener : Behaviour
	{
		public static float volume = 1f;
	}

	public enum AudioRolloffMode { Logarithmic, Linear, Custom }

	public class AudioSource : Behaviour, IEngineAwake
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public bool mute;
		public bool playOnAwake = true;
		public int priority = 128;
		public float spatialBlend;
		public float minDistance = 1f;
		public float maxDistance = 500f;
		public AudioRolloffMode rolloffMode;
		[NonSerialized] bool m_playing, m_paused;
		[NonSerialized] float m_startTime, m_pausedAt;

		void IEngineAwake.EngineAwake()
		{
			if (playOnAwake && enabled)
				Play();
		}

		float Elapsed { get { return (m_paused ? m_pausedAt : Time.realtimeSinceStartup) - m_startTime; } }

		/// <summary>Playing until stopped, or until a non-looping clip has run its length (audio runs in real time).</summary>
		public bool isPlaying
		{
			get { return m_playing && !m_paused && clip != null && (loop || Elapsed * Mathf.Abs(pitch) < clip.length); }
		}

		public void Play()
		{
			if (clip == null || !enabled || !gameObject.activeInHierarchy)
				return;
			if (m_paused)
				m_startTime = Time.realtimeSinceStartup - (m_pausedAt - m_startTime);
			else
				m_startTime = Time.realtimeSinceStartup;
			m_playing = true;
			m_paused = false;
			if (AudioListener.volume > 0f)
				EngineHost.Output?.Invoke("Sound: " + clip.name);
		}
		public void Stop() { m_playing = m_paused = false; }
		public void Pause()
		{
			if (isPlaying)
			{
				m_paused = true;
				m_pausedAt = Time.realtimeSinceStartup;
			}
		}
	}
}
