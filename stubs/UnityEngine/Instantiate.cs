// Stand-in for the Unity engine's Instantiate copy rules (not the engine's code): hierarchy copy, serialized fields, reference remapping.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
#pragma warning disable SYSLIB0050 // FieldAttributes.NotSerialized is how [NonSerialized] shows on a field

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly FieldInfo s_enabledField = typeof(Behaviour).GetField("m_enabled", BindingFlags.Instance | BindingFlags.NonPublic);

		public static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			if (original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcRoot = original as GameObject ?? (original as Component)?.gameObject;
			if (srcRoot == null)
			{
				Object copy = original.CloneAsset();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject root = CopyTree(srcRoot, null, map);
			foreach (KeyValuePair<Object, Object> pair in map)
				if (pair.Key is Component c && !(c is Transform))
					CopyFields(c, (Component)pair.Value, map);
			root.name = srcRoot.name + "(Clone)";
			root.transform.position = position ?? srcRoot.transform.position;
			root.transform.rotation = rotation ?? srcRoot.transform.rotation;
			if (!root.m_isAsset && root.activeInHierarchy)
				EngineHost.Activate(root);
			return map[original];
		}

		static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject dst = new GameObject(src.name);
			dst.m_activeSelf = src.m_activeSelf;
			dst.tag = src.tag;
			dst.layer = src.layer;
			Transform st = src.transform, dt = dst.transform;
			dt.m_parent = parent;
			if (parent != null)
				parent.m_children.Add(dt);
			dt.m_localPosition = st.m_localPosition;
			dt.m_localRotation = st.m_localRotation;
			dt.m_localScale = st.m_localScale;
			map[src] = dst;
			map[st] = dt;
			foreach (Component c in src.m_components)
				if (!(c is Transform) && !c.m_destroyed)
					map[c] = dst.AttachNew(c.GetType());
			foreach (Transform child in st.m_children.ToArray())
				CopyTree(child.gameObject, dt, map);
			return dst;
		}

		/// <summary>Scripts: public and [SerializeField] fields. Built-in engine components: all fields but [NonSerialized] ones.</summary>
		static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
		{
			bool script = src is MonoBehaviour;
			for (Type t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Fields))
					if (IsCopied(f, script))
						f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
			if (src is Behaviour)
				s_enabledField.SetValue(dst, s_enabledField.GetValue(src));
		}

		static bool IsCopied(FieldInfo f, bool script)
		{
			if (f.IsStatic || f.IsLiteral || f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0 || !IsCopyable(f.FieldType))
				return false;
			return !script || f.IsPublic || f.IsDefined(typeof(SerializeField), true);
		}

		static bool IsCopyable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
				return true;
			if (t.IsArray)
				return t.GetArrayRank() == 1 && IsElement(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return IsElement(t.GetGenericArguments()[0]);
			if (t.Namespace == "UnityEngine")
				return !t.IsInterface && !typeof(Delegate).IsAssignableFrom(t);
			if (t.Namespace != null && t.Namespace.StartsWith("System"))
				return false;
			return !t.IsAbstract && !t.IsInterface && !t.IsGenericType && t.IsDefined(typeof(SerializableAttribute), false);
		}

		static bool IsElement(Type e)
		{
			return !e.IsArray && !(e.IsGenericType && e.GetGenericTypeDefinition() == typeof(List<>)) && IsCopyable(e);
		}

		static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
		{
			// Null stays null here, while Unity's serializer does not keep null for custom
			// serializable classes and gives such fields a new default instance.
			if (v == null || v is string)
				return v;
			if (v is Object o)
				return map.TryGetValue(o, out Object mapped) ? mapped : o;
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum)
				return v;
			if (v is Array a)
			{
				Array r = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++)
					r.SetValue(CopyValue(a.GetValue(i), map, depth), i);
				return r;
			}
			if (v is IList list && t.IsGenericType)
			{
				IList r = (IList)Activator.CreateInstance(t);
				foreach (object e in list)
					r.Add(CopyValue(e, map, depth));
				return r;
			}
			if (depth > 10)
				return null;
			bool engine = t.Namespace == "UnityEngine";
			if (engine && t.IsValueType)
				return v;
			object copy = t.IsValueType || t.GetConstructor(Fields & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true)
				: System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
			for (Type bt = t; bt != null && bt != typeof(object) && bt != typeof(ValueType); bt = bt.BaseType)
				foreach (FieldInfo f in bt.GetFields(Fields))
					if (engine ? !f.IsStatic && !f.IsLiteral && IsCopyable(f.FieldType) : IsCopied(f, true))
						f.SetValue(copy, CopyValue(f.GetValue(v), map, depth + 1));
			return copy;
		}
	}
}
