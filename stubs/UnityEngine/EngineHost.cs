// Stand-in for the Unity engine's player loop (not the engine's code): our host hooks, messages, frames, coroutines, scene loads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineHost
	{
		public static Action<int> SceneBuilder;
		public static string DataFolder;
		public static Action<string> Output = Console.WriteLine;
		public static string WwwMirror;
		public static bool QuitRequested;
		public static Vector3 Acceleration;
		/// <summary>The device's platform (Application.platform): Android unless a test sets another.</summary>
		public static RuntimePlatform Platform = RuntimePlatform.Android;

		internal static List<GameObject> s_live = new List<GameObject>();
		internal static List<GameObject> s_assets = new List<GameObject>();
		internal static List<KeyValuePair<Object, float>> s_toDestroy = new List<KeyValuePair<Object, float>>();
		internal static int s_buildingAsset;
		static List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		static List<Coroutine> s_coroutines = new List<Coroutine>();
		static readonly Dictionary<(Type, string, bool), MethodInfo> s_methods = new Dictionary<(Type, string, bool), MethodInfo>();
		static bool s_inFrame;
		static int s_pendingLevel = -1;
		static AsyncOperation s_pendingOp;
		static double s_fixedAccumulator;
		const float c_timeSlack = 1e-4f; // float rounding of the summed frame times

		/// <summary>Forgets every object, resource, time, prefs cache and input (the hooks above are kept).</summary>
		public static void Reset()
		{
			foreach (GameObject go in s_live)
				MarkDestroyed(go);
			foreach (GameObject go in s_assets)
				MarkDestroyed(go);
			s_live = new List<GameObject>();
			s_assets = new List<GameObject>();
			s_toDestroy = new List<KeyValuePair<Object, float>>();
			s_behaviours = new List<MonoBehaviour>();
			s_coroutines = new List<Coroutine>();
			s_buildingAsset = 0;
			s_inFrame = false;
			s_pendingLevel = -1;
			s_pendingOp = null;
			s_fixedAccumulator = 0;
			QuitRequested = false;
			Acceleration = Vector3.zero;
			Platform = RuntimePlatform.Android;
			Time.Reset();
			Input.Reset();
			Resources.Reset();
			PlayerPrefs.Reset();
			Application.Reset();
			AudioListener.volume = 1f;
			QualitySettings.Reset();
			RenderSettings.Reset();
			Shader.Reset();
		}

		/// <summary>Application.LoadLevel from the host: between frames the scene is built at once.</summary>
		public static void LoadScene(int i)
		{
			if (s_inFrame)
				RequestLoad(i);
			else
				DoLoad(i);
		}

		public static void PressKey(KeyCode k) { Input.Press(k); }

		public static IEnumerable<GameObject> LiveObjects { get { return s_live.FindAll(go => !go.m_destroyed); } }

		public static IEnumerable<string> PrefsLines { get { return PlayerPrefs.Lines(); } }

		public static GameObject NewPrefab(Func<GameObject> build)
		{
			s_buildingAsset++;
			try { return build(); }
			finally { s_buildingAsset--; }
		}

		public static void Run(float seconds)
		{
			// Game time moves only by these frames of a fixed 0.02 s, so 0.1 s gives 5 frames,
			// where the engine follows the clock; a Quit ends the run early.
			int frames = (int)Math.Round(seconds / Time.c_frame);
			for (int i = 0; i < frames && !QuitRequested; i++)
				Frame();
		}

		/// <summary>One frame: Start, fixed steps (FixedUpdate + physics), Update, coroutines, LateUpdate, end of frame.</summary>
		public static void Frame()
		{
			s_inFrame = true;
			Input.BeginFrame();
			Time.BeginFrame();
			RunStarts();
			s_fixedAccumulator += Time.deltaTime;
			while (s_fixedAccumulator >= Time.fixedDeltaTime - 1e-6 && Time.fixedDeltaTime > 0f)
			{
				s_fixedAccumulator -= Time.fixedDeltaTime;
				Time.s_inFixed = true;
				Broadcast("FixedUpdate");
				Physics.Step(Time.fixedDeltaTime);
				Time.s_inFixed = false;
			}
			RunStarts();
			Broadcast("Update");
			ResumeCoroutines();
			Broadcast("LateUpdate");
			EndOfFrame();
			Input.EndFrame();
			s_inFrame = false;
		}

		static void EndOfFrame()
		{
			float now = Time.time + c_timeSlack;
			List<KeyValuePair<Object, float>> due = s_toDestroy.FindAll(p => p.Value <= now);
			s_toDestroy.RemoveAll(p => p.Value <= now);
			foreach (KeyValuePair<Object, float> p in due)
				DestroyNow(p.Key);
			if (s_pendingLevel >= 0)
			{
				int level = s_pendingLevel;
				s_pendingLevel = -1;
				DoLoad(level);
			}
		}

		/// <summary>The game's loads happen at the end of the frame (the next one when asked between frames, e.g. by a tap).</summary>
		internal static AsyncOperation RequestLoad(int level)
		{
			if (s_pendingOp != null)
				s_pendingOp.m_done = true;
			s_pendingLevel = level;
			s_pendingOp = new AsyncOperation();
			return s_pendingOp;
		}

		static void DoLoad(int level)
		{
			s_pendingLevel = -1;
			foreach (GameObject go in s_live.ToArray())
				if (!go.m_destroyed && go.transform.m_parent == null && !go.m_persistent)
					DestroyNow(go);
			bool firstScene = Application.s_loadedLevel < 0;
			Application.s_loadedLevel = level;
			SceneBuilder?.Invoke(level);
			// As the engine, the scene the player starts with gets no OnLevelWasLoaded.
			foreach (MonoBehaviour mb in s_behaviours.ToArray())
				if (!firstScene && !mb.m_destroyed && mb.m_gameObject.activeInHierarchy)
					Call(mb, "OnLevelWasLoaded", level, true);
			if (s_pendingOp != null)
				s_pendingOp.m_done = true;
			s_pendingOp = null;
		}

		#region messages
		static MethodInfo FindMethod(Type type, string name, bool withArg)
		{
			if (s_methods.TryGetValue((type, name, withArg), out MethodInfo found))
				return found;
			for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length <= (withArg ? 1 : 0) && (found == null || m.GetParameters().Length == 1))
						found = m;
			s_methods[(type, name, withArg)] = found;
			return found;
		}

		/// <summary>Calls a message on a behaviour by reflection; false when it has no such method.</summary>
		internal static bool Call(MonoBehaviour mb, string name, object arg = null, bool withArg = false)
		{
			MethodInfo m = FindMethod(mb.GetType(), name, withArg);
			if (m == null)
				return false;
			try
			{
				object result = m.Invoke(mb, m.GetParameters().Length == 1 ? new[] { arg } : null);
				if (result is IEnumerator routine && !mb.m_destroyed)
					StartCoroutine(mb, routine);
			}
			catch (Exception e)
			{
				// The error prints as one line with only the first stack frame, where the engine
				// logs the whole trace; other behaviours still get the message.
				LogException(e is TargetInvocationException ? e.InnerException : e);
			}
			return true;
		}

		internal static void LogException(Exception e)
		{
			string at = (e.StackTrace ?? "").Trim().Split('\n')[0].Trim();
			Debug.LogError(e.GetType().Name + ": " + e.Message + " " + at);
		}

		static void Broadcast(string name)
		{
			foreach (MonoBehaviour mb in s_behaviours.ToArray())
				if (!mb.m_destroyed && mb.m_started && mb.enabled && mb.m_gameObject.activeInHierarchy)
					Call(mb, name);
			s_behaviours.RemoveAll(mb => mb.m_destroyed);
		}

		static void RunStarts()
		{
			for (bool again = true; again;)
			{
				again = false;
				foreach (MonoBehaviour mb in s_behaviours.ToArray())
					if (!mb.m_started && !mb.m_destroyed && mb.enabled && mb.m_gameObject.activeInHierarchy)
					{
						mb.m_started = again = true;
						Call(mb, "Start");
					}
			}
		}

		/// <summary>Awake (and OnEnable) of one component of an active live object.</summary>
		internal static void AwakeComponent(Component c)
		{
			if (c is MonoBehaviour mb)
			{
				if (mb.m_awoken || mb.m_destroyed)
					return;
				mb.m_awoken = true;
				s_behaviours.Add(mb);
				Call(mb, "Awake");
				if (!mb.m_destroyed && mb.enabled && mb.m_gameObject.activeInHierarchy)
					Call(mb, "OnEnable");
			}
			else if (c is IEngineAwake e)
				e.EngineAwake();
		}

		/// <summary>The object and its active children became active: Awake the new, OnEnable the enabled.</summary>
		internal static void Activate(GameObject go)
		{
			foreach (Component c in go.m_components.ToArray())
			{
				if (go.m_destroyed || !go.activeInHierarchy)
					return;
				if (c.m_destroyed)
					continue;
				if (c is MonoBehaviour mb && mb.m_awoken)
				{
					if (mb.enabled)
						Call(mb, "OnEnable");
				}
				else
					AwakeComponent(c);
			}
			foreach (Transform child in go.transform.m_children.ToArray())
				if (child.gameObject.m_activeSelf)
					Activate(child.gameObject);
		}

		static void Deactivate(GameObject go)
		{
			foreach (Component c in go.m_components.ToArray())
				if (c is MonoBehaviour mb && mb.m_awoken && !mb.m_destroyed)
				{
					StopCoroutines(mb);
					if (mb.enabled)
						Call(mb, "OnDisable");
				}
			foreach (Transform child in go.transform.m_children.ToArray())
				if (child.gameObject.m_activeSelf)
					Deactivate(child.gameObject);
		}

		internal static void ActivationChanged(GameObject go, bool wasActive)
		{
			bool now = go.activeInHierarchy;
			if (go.m_isAsset || go.m_destroyed || now == wasActive)
				return;
			if (now)
				Activate(go);
			else
				Deactivate(go);
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (b is MonoBehaviour mb && mb.m_awoken && !mb.m_destroyed && mb.m_gameObject.activeInHierarchy)
				Call(mb, mb.enabled ? "OnEnable" : "OnDisable");
		}
		#endregion

		#region destroy
		internal static void DestroyNow(Object obj)
		{
			if (obj == null)
				return;
			if (obj is Transform t)
				obj = t.gameObject;
			if (obj is GameObject go)
			{
				if (!go.m_isAsset && go.activeInHierarchy)
					Deactivate(go);
				SendOnDestroy(go);
				go.transform.m_parent?.m_children.Remove(go.transform);
				go.transform.m_parent = null;
				MarkDestroyed(go);
				s_live.RemoveAll(o => o.m_destroyed);
			}
			else if (obj is Component c)
			{
				if (c is MonoBehaviour mb && mb.m_awoken)
				{
					StopCoroutines(mb);
					if (mb.enabled && mb.m_gameObject.activeInHierarchy)
						Call(mb, "OnDisable");
					Call(mb, "OnDestroy");
				}
				c.m_destroyed = true;
				c.m_gameObject.m_components.Remove(c);
			}
			else
				obj.m_destroyed = true;
		}

		static void SendOnDestroy(GameObject go)
		{
			foreach (Component c in go.m_components.ToArray())
				if (c is MonoBehaviour mb && mb.m_awoken && !mb.m_destroyed)
					Call(mb, "OnDestroy");
			foreach (Transform child in go.transform.m_children.ToArray())
				SendOnDestroy(child.gameObject);
		}

		static void MarkDestroyed(GameObject go)
		{
			go.m_destroyed = true;
			foreach (Component c in go.m_components)
				c.m_destroyed = true;
			foreach (Transform child in go.transform.m_children)
				MarkDestroyed(child.gameObject);
		}
		#endregion

		#region coroutines
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null)
				return null;
			if (!owner.m_gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine not started: the game object '" + owner.name + "' is inactive");
				return null;
			}
			Coroutine c = new Coroutine { m_owner = owner, m_routine = routine };
			s_coroutines.Add(c);
			Step(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine c in s_coroutines)
				if (c.m_owner == (object)owner)
					c.m_done = true;
		}

		static void Step(Coroutine c)
		{
			try
			{
				if (!c.m_routine.MoveNext())
				{
					c.m_done = true;
					return;
				}
			}
			catch (Exception e)
			{
				c.m_done = true;
				LogException(e);
				return;
			}
			object y = c.m_routine.Current;
			c.m_yieldFrame = Time.frameCount;
			if (y is WaitForSeconds w)
				c.m_resumeAt = Time.time + w.m_seconds;
			else if (y is IEnumerator nested)
				y = StartCoroutine(c.m_owner, nested);
			c.m_wait = y;
		}

		static bool Ready(Coroutine c)
		{
			object w = c.m_wait;
			if (w is WaitForSeconds)
				return Time.time + c_timeSlack >= c.m_resumeAt;
			if (w is Coroutine inner)
				return inner.m_done;
			if (w is AsyncOperation op)
				return op.isDone;
			if (w is WWW www)
				return www.isDone;
			// Any other yielded value, null or not, resumes after the next frame's Update; the
			// engine's special waits, such as the end of the frame or a fixed update, resume at
			// other points.
			return true;
		}

		/// <summary>After Update: each coroutine whose wait is over goes on (never in the frame it yielded).</summary>
		static void ResumeCoroutines()
		{
			foreach (Coroutine c in s_coroutines.ToArray())
			{
				if (c.m_done || c.m_owner.m_destroyed)
					c.m_done = true;
				else if (c.m_yieldFrame != Time.frameCount && Ready(c))
					Step(c);
			}
			s_coroutines.RemoveAll(c => c.m_done);
		}
		#endregion
	}

	/// <summary>Built-in components that do something when their object wakes (play on awake).</summary>
	internal interface IEngineAwake
	{
		void EngineAwake();
	}
}
