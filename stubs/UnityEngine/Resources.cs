// Stand-in for the Unity engine's Resources and TextAsset (not the engine's code): assets the host registered, blank art otherwise.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> s_assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
		static readonly Dictionary<string, Object> s_placeholders = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

		internal static void Reset() { s_assets.Clear(); s_placeholders.Clear(); }

		/// <summary>Host hook: what Load returns for that path (a prefab from EngineHost.NewPrefab, a material, a clip...).</summary>
		public static void Register(string path, Object asset) { s_assets[path] = asset; }

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		public static Object Load(string path, Type type)
		{
			if (s_assets.TryGetValue(path, out Object asset) && asset != null)
			{
				if (type.IsInstanceOfType(asset))
					return asset;
				if (asset is GameObject go && typeof(Component).IsAssignableFrom(type))
					return go.GetComponent(type);
				return null;
			}
			// Art the host did not register: a blank object of the asked type named after the path.
			if (type == typeof(Object) || typeof(GameObject).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
				return null;
			string key = type.FullName + ":" + path;
			if (!s_placeholders.TryGetValue(key, out Object blank))
			{
				blank = (Object)Activator.CreateInstance(type, true);
				blank.name = path.Substring(path.LastIndexOf('/') + 1);
				s_placeholders[key] = blank;
			}
			return blank;
		}

		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { m_done = true }; }
	}

	public class TextAsset : Object
	{
		string m_text = "";

		public TextAsset() { }
		public TextAsset(string text) { m_text = text ?? ""; }
		public string text { get { return m_text; } }
		public byte[] bytes { get { return System.Text.Encoding.UTF8.GetBytes(m_text); } }
	}
}
