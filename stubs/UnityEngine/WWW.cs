// Stand-in for the Unity engine's WWW (not the engine's code): the promo server can't be had, so the url's path is read from EngineHost.WwwMirror.
using System;
using System.IO;

namespace UnityEngine
{
	public class WWW
	{
		readonly byte[] m_bytes = new byte[0];
		public readonly string error;

		public WWW(string url)
		{
			string file = null;
			if (!string.IsNullOrEmpty(EngineHost.WwwMirror) && Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
				file = Path.Combine(EngineHost.WwwMirror, Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/'));
			if (file != null && File.Exists(file))
				m_bytes = File.ReadAllBytes(file);
			else
				error = "404 Not Found";
		}

		public bool isDone { get { return true; } }
		public byte[] bytes { get { return m_bytes; } }
		public string text { get { return System.Text.Encoding.UTF8.GetString(m_bytes); } }
		public Texture2D texture
		{
			get
			{
				Texture2D t = new Texture2D(2, 2);
				t.LoadImage(m_bytes);
				return t;
			}
		}
	}
}
