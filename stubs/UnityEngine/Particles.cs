// Stand-in for the Unity engine's ParticleSystem (not the engine's code): a state holder that knows when it plays.
using System;

namespace UnityEngine
{
	public class ParticleSystem : Component, IEngineAwake
	{
		/// <summary>
		/// No particles are simulated here, so emission, speed, size and colour settings have no
		/// effect, unlike Unity's ParticleSystem.
		/// </summary>
		public float duration = 5f;
		public bool playOnAwake = true;
		public float startLifetime = 5f;
		public float startSpeed = 5f;
		public float startSize = 1f;
		public Color startColor = Color.white;
		public float emissionRate = 10f;
		public int maxParticles = 1000;
		[SerializeField] bool m_loop = true;
		[NonSerialized] bool m_playing;
		[NonSerialized] float m_startTime;

		void IEngineAwake.EngineAwake()
		{
			if (playOnAwake)
				Play(false);
		}

		/// <summary>Turning looping off lets the current cycle finish.</summary>
		public bool loop
		{
			get { return m_loop; }
			set
			{
				if (m_loop && !value && m_playing && duration > 0f)
					m_startTime = Time.time - (Time.time - m_startTime) % duration;
				m_loop = value;
			}
		}

		public bool isPlaying { get { return m_playing && (m_loop || Time.time - m_startTime < duration + startLifetime); } }

		public void Play() { Play(true); }
		public void Play(bool withChildren) { ForEach(withChildren, p => { if (!p.isPlaying) p.m_startTime = Time.time; p.m_playing = true; }); }
		public void Stop() { Stop(true); }
		public void Stop(bool withChildren) { ForEach(withChildren, p => p.m_playing = false); }

		void ForEach(bool withChildren, Action<ParticleSystem> action)
		{
			if (withChildren)
				foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true))
					action(p);
			else
				action(this);
		}
	}
}
