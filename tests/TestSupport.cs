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

/// <summary>
/// The game started as the example starts it, with its printed lines kept.
/// </summary>
public abstract class GameTest : EngineTest
{
	protected readonly System.Collections.Generic.List<string> m_lines = new System.Collections.Generic.List<string>();

	/// <summary>Saved prefs first when given (lines "type key value", type i/f/s; else those of the last start), then the start.</summary>
	protected void Start(string game, params string[] prefs)
	{
		if (prefs.Length > 0)
			File.WriteAllLines(Path.Combine(m_dataFolder, "PlayerPrefs.txt"), Array.ConvertAll(prefs, p => p.Replace(' ', '\t')));
		EngineHost.Output = m_lines.Add;
		Example.Game.Start(new[] { "--game", game, "--data", m_dataFolder });
	}

	/// <summary>Runs the commands and gives what they printed.</summary>
	protected string Run(params string[] commands)
	{
		int from = m_lines.Count;
		foreach (string c in commands)
			Example.Game.Command(c);
		return string.Join("\n", m_lines.GetRange(from, m_lines.Count - from));
	}

	/// <summary>From the menu into level 1's race (the input popup on the screen).</summary>
	protected void StartRace(string game, params string[] prefs)
	{
		Start(game, prefs);
		Run("wait 9", "click playButton", "click levelTile", "wait 0.1");
	}

	protected static CEVehicle Player()
	{
		return UnityEngine.Object.FindObjectOfType<CEVehicleControllerPlayer>().GetComponent<CEVehicle>();
	}
}
