// Stand-in for the Unity engine's rendering types (not the engine's code): Camera, Renderer, Material, Shader, Texture, Mesh, settings; state holders and plain camera maths.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float farClipPlane = 1000f;
		public bool orthographic;
		public float orthographicSize = 5f;

		/// <summary>First enabled camera on an active object tagged MainCamera, else the first enabled camera.</summary>
		public static Camera main
		{
			get
			{
				Camera first = null;
				foreach (Object o in FindObjectsOfType(typeof(Camera)))
				{
					Camera c = (Camera)o;
					if (!c.enabled)
						continue;
					if (c.tag == "MainCamera")
						return c;
					// Unity's Camera.main gives null when no enabled camera is tagged MainCamera.
					// This stub falls back to the first enabled camera instead.
					first = first ?? c;
				}
				return first;
			}
		}

		public int pixelWidth { get { return Screen.width; } }
		public int pixelHeight { get { return Screen.height; } }
		public float aspect { get { return (float)pixelWidth / pixelHeight; } }

		/// <summary>The point at viewport (x, y) and distance z in front of the camera (looking along its +z).</summary>
		public Vector3 ViewportToWorldPoint(Vector3 v)
		{
			float halfHeight = orthographic ? orthographicSize : MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * v.z;
			Vector3 local = new Vector3((v.x * 2f - 1f) * halfHeight * aspect, (v.y * 2f - 1f) * halfHeight, v.z);
			return transform.position + transform.rotation * local;
		}
		public Vector3 ViewportToScreenPoint(Vector3 v) { return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z); }
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		[SerializeField] Material[] m_sharedMaterials = new Material[0];
		[NonSerialized] bool m_instanced;

		public Material sharedMaterial
		{
			get { return m_sharedMaterials.Length > 0 ? m_sharedMaterials[0] : null; }
			set { if (m_sharedMaterials.Length == 0) m_sharedMaterials = new Material[1]; m_sharedMaterials[0] = value; }
		}
		public Material[] sharedMaterials { get { return (Material[])m_sharedMaterials.Clone(); } set { m_sharedMaterials = (Material[])(value ?? new Material[0]).Clone(); m_instanced = false; } }
		/// <summary>The renderer's own copy of its material, made on first use.</summary>
		public Material material
		{
			get
			{
				if (!m_instanced)
				{
					for (int i = 0; i < m_sharedMaterials.Length; i++)
						if (m_sharedMaterials[i] != null)
							m_sharedMaterials[i] = new Material(m_sharedMaterials[i]) { name = m_sharedMaterials[i].name + " (Instance)" };
					m_instanced = true;
				}
				return sharedMaterial;
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
		internal static void Reset() { s_shaders.Clear(); }

		public static Shader Find(string name)
		{
			// Here any name gives a shader, made and cached on first request. Unity's Shader.Find
			// returns null for a shader it cannot find.
			if (!s_shaders.TryGetValue(name, out Shader s))
				s_shaders[name] = s = new Shader { name = name };
			return s;
		}
	}

	public class Material : Object
	{
		public Shader shader;
		Dictionary<string, Color> m_colors = new Dictionary<string, Color>();
		Dictionary<string, Texture> m_textures = new Dictionary<string, Texture>();
		Dictionary<string, Vector2> m_offsets = new Dictionary<string, Vector2>();

		Material() { }
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			m_colors = new Dictionary<string, Color>(source.m_colors);
			m_textures = new Dictionary<string, Texture>(source.m_textures);
			m_offsets = new Dictionary<string, Vector2>(source.m_offsets);
		}
		internal override Object CloneAsset() { return new Material(this); }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset
		{
			get { return m_offsets.TryGetValue("_MainTex", out Vector2 v) ? v : Vector2.zero; }
			set { m_offsets["_MainTex"] = value; }
		}
		public Color GetColor(string name) { return m_colors.TryGetValue(name, out Color c) ? c : Color.white; }
		public void SetColor(string name, Color c) { m_colors[name] = c; }
		public Texture GetTexture(string name) { return m_textures.TryGetValue(name, out Texture t) ? t : null; }
		public void SetTexture(string name, Texture t) { m_textures[name] = t; }
	}

	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	public class Texture : Object
	{
		internal int m_width, m_height;
		public int width { get { return m_width; } }
		public int height { get { return m_height; } }
	}

	public class Texture2D : Texture
	{
		Texture2D() { }
		public Texture2D(int width, int height) { m_width = width; m_height = height; }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }

		/// <summary>Reads the size of a PNG or JPEG image; false when the data is neither.</summary>
		public bool LoadImage(byte[] data)
		{
			// This stub only reads the width and height from the PNG or JPEG header and decodes no
			// pixels. Unity loads the image data into the texture.
			if (data == null || data.Length < 24)
				return false;
			if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
			{
				m_width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
				m_height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
				return true;
			}
			for (int i = 2; data[0] == 0xFF && data[1] == 0xD8 && i + 9 < data.Length;)
			{
				if (data[i] != 0xFF)
					return false;
				byte marker = data[i + 1];
				if (marker >= 0xC0 && marker <= 0xC3)
				{
					m_height = (data[i + 5] << 8) | data[i + 6];
					m_width = (data[i + 7] << 8) | data[i + 8];
					return true;
				}
				i += 2 + ((data[i + 2] << 8) | data[i + 3]);
			}
			return false;
		}
	}

	public class Mesh : Object
	{
		Vector2[] m_uv = new Vector2[0];
		Vector3[] m_vertices = new Vector3[0];
		int[] m_triangles = new int[0];

		/// <summary>Copied in and out, as the engine does.</summary>
		public Vector2[] uv { get { return (Vector2[])m_uv.Clone(); } set { m_uv = (Vector2[])value.Clone(); } }
		public Vector3[] vertices { get { return (Vector3[])m_vertices.Clone(); } set { m_vertices = (Vector3[])value.Clone(); } }
		public int[] triangles { get { return (int[])m_triangles.Clone(); } set { m_triangles = (int[])value.Clone(); } }

		/// <summary>The box around the vertices, as the engine recomputes it when they are set.</summary>
		public Bounds bounds
		{
			get
			{
				Vector3 min = m_vertices.Length > 0 ? m_vertices[0] : Vector3.zero, max = min;
				foreach (Vector3 v in m_vertices)
				{
					min = new Vector3(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
					max = new Vector3(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
				}
				return new Bounds((min + max) * 0.5f, max - min);
			}
		}
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
	}

	public static class QualitySettings
	{
		static int s_level = 3;
		internal static void Reset() { s_level = 3; }

		public static string[] names { get { return new[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" }; } }
		public static int GetQualityLevel() { return s_level; }
		public static void SetQualityLevel(int index) { SetQualityLevel(index, true); }
		/// <summary>
		/// applyExpensiveChanges is ignored and only the stored index changes. Unity applies the
		/// chosen level's settings.
		/// </summary>
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) { s_level = Mathf.Clamp(index, 0, names.Length - 1); }
	}

	public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }

	public static class RenderSettings
	{
		public static bool fog;
		public static FogMode fogMode = FogMode.ExponentialSquared;
		public static float fogStartDistance = 0f;
		public static float fogEndDistance = 300f;

		internal static void Reset()
		{
			fog = false;
			fogMode = FogMode.ExponentialSquared;
			fogStartDistance = 0f;
			fogEndDistance = 300f;
		}
	}
}
