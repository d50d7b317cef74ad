// Stand-in for the Unity engine's Application, Time, Input, Screen, Debug and Handheld (not the engine's code).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum RuntimePlatform { IPhonePlayer = 8, Android = 11 }

	public static class Application
	{
		internal static int s_loadedLevel = -1;
		public static int targetFrameRate = -1;

		internal static void Reset() { s_loadedLevel = -1; targetFrameRate = -1; }

		public static int loadedLevel { get { return s_loadedLevel; } }
		public static string persistentDataPath { get { return EngineHost.DataFolder; } }
		public static RuntimePlatform platform { get { return EngineHost.Platform; } }
		public static void LoadLevel(int index) { EngineHost.RequestLoad(index); }
		public static AsyncOperation LoadLevelAsync(int index) { return EngineHost.RequestLoad(index); }
		/// <summary>
		/// Only prints the address; the engine opens it.
		/// </summary>
		public static void OpenURL(string url) { EngineHost.Output?.Invoke("OpenURL: " + url); }
		/// <summary>
		/// Only prints and sets QuitRequested, which ends EngineHost.Run; the engine closes the
		/// player.
		/// </summary>
		public static void Quit()
		{
			EngineHost.Output?.Invoke("Quit");
			EngineHost.QuitRequested = true;
		}
	}

	public static class Time
	{
		/// <summary>
		/// Each frame is a fixed 0.02 s, where the engine measures real frame times.
		/// </summary>
		internal const float c_frame = 0.02f;
		internal static bool s_inFixed;
		static double s_time, s_realtime;
		static float s_deltaTime, s_smoothDeltaTime;
		static int s_frameCount;
		public static float timeScale = 1f;
		public static float fixedDeltaTime = 0.02f;

		internal static void Reset()
		{
			s_inFixed = false;
			s_time = s_realtime = 0;
			s_deltaTime = s_smoothDeltaTime = 0f;
			s_frameCount = 0;
			timeScale = 1f;
			fixedDeltaTime = 0.02f;
		}

		internal static void BeginFrame()
		{
			s_frameCount++;
			s_deltaTime = c_frame * timeScale;
			s_smoothDeltaTime = s_frameCount == 1 ? s_deltaTime : s_smoothDeltaTime + (s_deltaTime - s_smoothDeltaTime) * 0.2f;
			s_time += s_deltaTime;
			s_realtime += c_frame;
		}

		public static float time { get { return (float)s_time; } }
		/// <summary>Inside FixedUpdate this is the fixed step, as in the engine.</summary>
		public static float deltaTime { get { return s_inFixed ? fixedDeltaTime : s_deltaTime; } }
		public static float smoothDeltaTime { get { return s_smoothDeltaTime; } }
		public static float realtimeSinceStartup { get { return (float)s_realtime; } }
		public static int frameCount { get { return s_frameCount; } }
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Menu = 319
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> s_pending = new HashSet<KeyCode>(), s_down = new HashSet<KeyCode>();

		internal static void Reset() { s_pending.Clear(); s_down.Clear(); }
		internal static void Press(KeyCode k) { s_pending.Add(k); }
		internal static void BeginFrame() { s_down.UnionWith(s_pending); s_pending.Clear(); }
		internal static void EndFrame() { s_down.Clear(); }

		/// <summary>
		/// A press lasts only the frame after Press, so GetKey is true just then; the engine's
		/// GetKey stays true for as long as the key is held down.
		/// </summary>
		public static bool GetKey(KeyCode key) { return s_down.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return s_down.Contains(key); }
		public static Vector3 acceleration { get { return EngineHost.Acceleration; } }
	}

	public static class Screen
	{
		public static int width { get { return 1280; } }
		public static int height { get { return 720; } }
	}

	public static class Handheld
	{
		public static void Vibrate() { }
	}

	public static class Debug
	{
		static void Print(string line) { EngineHost.Output?.Invoke(line); }
		static string Text(object message) { return message == null ? "Null" : message.ToString(); }

		public static void Log(object message) { Print(Text(message)); }
		public static void LogWarning(object message) { Print("Warning: " + Text(message)); }
		public static void LogError(object message) { Print("Error: " + Text(message)); }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
	}
}
