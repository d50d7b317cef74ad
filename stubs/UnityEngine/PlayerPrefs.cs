// Stand-in for the Unity engine's PlayerPrefs (not the engine's code): typed keys kept in a text file under EngineHost.DataFolder.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		const string c_fileName = "PlayerPrefs.txt";
		// key -> (type i/f/s, value)
		static Dictionary<string, KeyValuePair<char, string>> s_prefs;

		internal static void Reset() { s_prefs = null; }

		static string FilePath { get { return string.IsNullOrEmpty(EngineHost.DataFolder) ? null : Path.Combine(EngineHost.DataFolder, c_fileName); } }

		static Dictionary<string, KeyValuePair<char, string>> Prefs
		{
			get
			{
				if (s_prefs != null)
					return s_prefs;
				s_prefs = new Dictionary<string, KeyValuePair<char, string>>();
				string path = FilePath;
				if (path != null && File.Exists(path))
					foreach (string line in File.ReadAllLines(path))
					{
						string[] parts = line.Split('\t');
						if (parts.Length == 3 && parts[0].Length == 1)
							s_prefs[Unescape(parts[1])] = new KeyValuePair<char, string>(parts[0][0], Unescape(parts[2]));
					}
				return s_prefs;
			}
		}

		static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
		static string Unescape(string s)
		{
			var sb = new System.Text.StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '\\' && i + 1 < s.Length)
				{
					c = s[++i];
					c = c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c;
				}
				sb.Append(c);
			}
			return sb.ToString();
		}

		static string Get(string key, char type)
		{
			return Prefs.TryGetValue(key, out KeyValuePair<char, string> v) && v.Key == type ? v.Value : null;
		}
		static void Set(string key, char type, string value)
		{
			Prefs[key] = new KeyValuePair<char, string>(type, value);
			// This stub writes the file on every change. Unity keeps changes in memory until Save
			// is called or the application quits.
			Save();
		}

		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { string v = Get(key, 'i'); return v == null ? defaultValue : int.Parse(v, CultureInfo.InvariantCulture); }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { string v = Get(key, 'f'); return v == null ? defaultValue : float.Parse(v, CultureInfo.InvariantCulture); }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { return Get(key, 's') ?? defaultValue; }
		public static void SetInt(string key, int value) { Set(key, 'i', value.ToString(CultureInfo.InvariantCulture)); }
		public static void SetFloat(string key, float value) { Set(key, 'f', value.ToString("R", CultureInfo.InvariantCulture)); }
		public static void SetString(string key, string value) { Set(key, 's', value ?? ""); }
		public static bool HasKey(string key) { return Prefs.ContainsKey(key); }

		/// <summary>Writes the file (also done on every change, so a restart reads them back).</summary>
		public static void Save()
		{
			string path = FilePath;
			if (path == null)
				return;
			Directory.CreateDirectory(EngineHost.DataFolder);
			File.WriteAllLines(path, Prefs.OrderBy(p => p.Key, System.StringComparer.Ordinal)
				.Select(p => p.Value.Key + "\t" + Escape(p.Key) + "\t" + Escape(p.Value.Value)));
		}

		internal static IEnumerable<string> Lines()
		{
			return Prefs.OrderBy(p => p.Key, System.StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value.Value).ToList();
		}
	}
}
