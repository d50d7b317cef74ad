// Stand-in for the Unity engine's legacy Animation and Animator (not the engine's code): state holders whose clips run in game time.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum AnimationPlayMode { Stop = 0, Queue = 1, Mix = 2 }

	/// <summary>A clip's playback; clips the host did not give are blank (length 0).</summary>
	public class AnimationState
	{
		public readonly string name;
		public float length;
		internal bool m_enabled;
		float m_baseTime, m_baseStamp, m_speed = 1f;

		internal AnimationState(string name) { this.name = name; }

		public float time
		{
			get { return m_enabled ? m_baseTime + (Time.time - m_baseStamp) * m_speed : m_baseTime; }
			set { m_baseTime = value; m_baseStamp = Time.time; }
		}
		public float speed
		{
			get { return m_speed; }
			set { time = time; m_speed = value; }
		}
		public float normalizedTime
		{
			get { return length > 0f ? time / length : 0f; }
			set { time = value * length; }
		}
		/// <summary>Plays once: done when the time leaves [0, length].</summary>
		internal bool Playing
		{
			get
			{
				if (m_enabled && (time > length || time < 0f))
				{
					m_enabled = false;
					time = 0f;
				}
				return m_enabled;
			}
		}
		internal void Start() { time = time; m_enabled = true; }
		internal void Stop() { m_enabled = false; time = 0f; }
	}

	public class Animation : Behaviour
	{
		readonly Dictionary<string, AnimationState> m_states = new Dictionary<string, AnimationState>();

		public AnimationState this[string name]
		{
			get
			{
				if (!m_states.TryGetValue(name, out AnimationState s))
					m_states[name] = s = new AnimationState(name);
				return s;
			}
		}

		public bool isPlaying
		{
			get
			{
				bool any = false;
				foreach (AnimationState s in m_states.Values)
					any |= s.Playing;
				return any;
			}
		}

		public bool Play(string name) { return Play(name, AnimationPlayMode.Stop); }
		/// <summary>Stop mode stops the other clips; a clip already playing goes on.</summary>
		public bool Play(string name, AnimationPlayMode mode)
		{
			AnimationState state = this[name];
			if (mode == AnimationPlayMode.Stop)
				foreach (AnimationState s in m_states.Values)
					if (s != state)
						s.Stop();
			if (!state.Playing)
				state.Start();
			return true;
		}
	}

	public class Animator : Behaviour { }
}
