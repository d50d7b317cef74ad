// Stand-in for the Unity engine's GameObject (not the engine's code): components, activation, tags, find, messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;
		internal bool m_isAsset;
		internal bool m_persistent;
		Transform m_transform;

		/// <summary>
		/// Any string is taken as a tag here; the engine throws for a tag that is not defined.
		/// </summary>
		public string tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			m_isAsset = EngineHost.s_buildingAsset > 0;
			m_transform = (Transform)AttachNew(typeof(Transform));
			(m_isAsset ? EngineHost.s_assets : EngineHost.s_live).Add(this);
			foreach (Type t in components)
				AddComponent(t);
		}

		public Transform transform { get { return m_transform; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return m_activeSelf; } }
		public bool activeInHierarchy
		{
			get { return m_activeSelf && (m_transform.m_parent == null || m_transform.m_parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			if (m_activeSelf == value)
				return;
			bool was = activeInHierarchy;
			m_activeSelf = value;
			EngineHost.ActivationChanged(this, was);
		}

		/// <summary>Creates and attaches a component without any message.</summary>
		internal Component AttachNew(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.m_gameObject = this;
			m_components.Add(c);
			return c;
		}

		public Component AddComponent(Type type)
		{
			if (type == typeof(Transform))
				return m_transform;
			Component c = AttachNew(type);
			if (!m_isAsset && activeInHierarchy)
				EngineHost.AwakeComponent(c);
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_components)
				if (!c.m_destroyed && type.IsInstanceOfType(c))
					return c;
			return null;
		}
		public T GetComponent<T>()
		{
			foreach (Component c in m_components)
				if (!c.m_destroyed && c is T t)
					return t;
			return default(T);
		}
		public T GetComponentInChildren<T>() { List<T> l = Collect<T>(typeof(T), true, false); return l.Count > 0 ? l[0] : default(T); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return Collect<T>(typeof(T), true, includeInactive).ToArray(); }

		List<T> Collect<T>(Type type, bool children, bool includeInactive, List<T> into = null)
		{
			into = into ?? new List<T>();
			if (children && !includeInactive && !activeInHierarchy)
				return into;
			foreach (Component c in m_components)
				if (!c.m_destroyed && type.IsInstanceOfType(c))
					into.Add((T)(object)c);
			if (children)
				foreach (Transform child in m_transform.m_children)
					child.gameObject.Collect(type, true, includeInactive, into);
			return into;
		}

		/// <summary>Calls methodName (any access level) on every enabled MonoBehaviour of this active object.</summary>
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			if (!activeInHierarchy)
				return;
			bool received = false;
			foreach (Component c in m_components.ToArray())
				if (c is MonoBehaviour mb && !mb.m_destroyed && mb.enabled)
					received |= EngineHost.Call(mb, methodName, value, true);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			string[] path = name.Trim('/').Split('/');
			foreach (GameObject go in EngineHost.s_live)
			{
				if (go.m_destroyed || !go.activeInHierarchy || go.name != path[path.Length - 1])
					continue;
				Transform t = go.m_transform;
				int i = path.Length - 2;
				for (; i >= 0 && t.m_parent != null && t.m_parent.name == path[i]; i--)
					t = t.m_parent;
				if (i < 0 && (!name.StartsWith("/") || t.m_parent == null))
					return go;
			}
			return null;
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			// A tag that is not defined gives null here; the engine throws for it.
			return EngineHost.s_live.Find(go => !go.m_destroyed && go.activeInHierarchy && go.tag == tag);
		}
	}
}
