using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A fresh engine for each test: no objects, and saved prefs in a new empty folder.
/// </summary>
public abstract class EngineTest
{
	protected readonly string m_dataFolder;

	protected EngineTest()
	{
		EngineHost.Reset();
		m_dataFolder = Path.Combine(Path.GetTempPath(), "carengine-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(m_dataFolder);
		EngineHost.DataFolder = m_dataFolder;
	}

	/// <summary>Sets a field as the editor would, private [SerializeField] ones included.</summary>
	protected static void SetField(object target, string name, object value)
	{
		Type t = target.GetType();
		FieldInfo f = null;
		while (f == null && t != null)
		{
			f = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			t = t.BaseType;
		}
		f.SetValue(target, value);
	}
}
