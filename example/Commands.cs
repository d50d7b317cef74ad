// The player's part: start the game, then run the typed commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Example
{
	public static class Game
	{
		/// <summary>cars, formula, motos or boats (the race scene builds that variant).</summary>
		public static string Variant = "cars";

		/// <summary>Args: [--game cars|formula|motos|boats] [--data DIR]. Builds nothing but scene 0.</summary>
		public static void Start(string[] args)
		{
			string data = Path.Combine(Directory.GetCurrentDirectory(), "data");
			Variant = "cars";
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				if (args[i] == "--game") Variant = args[i + 1];
				else if (args[i] == "--data") data = Path.GetFullPath(args[i + 1]);
			}
			if (Array.IndexOf(new[] { "cars", "formula", "motos", "boats" }, Variant) < 0)
			{
				EngineHost.Output("error: unknown game " + Variant + ", playing cars");
				Variant = "cars";
			}
			CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
			EngineHost.Reset();
			// The same random draws (grid slots, AI) each start, so that a typed session replays the same.
			UnityEngine.Random.seed = 7;
			Directory.CreateDirectory(data);
			EngineHost.DataFolder = data;
			EngineHost.WwwMirror = Path.Combine(data, "promo-server");
			EngineHost.SceneBuilder = BuildScene;
			GameManagerPrefab.Register();
			MenuScene.Register();
			RaceScene.Register();
			EngineHost.LoadScene(0);
		}

		static void BuildScene(int scene)
		{
			switch (scene)
			{
				case 0: SplashScene.Build(); break;
				case 1: MenuScene.Build(); break;
				case 2: RaceScene.Build(); break;
				default: EngineHost.Output("error: no scene " + scene); break;
			}
		}

		/// <summary>Runs one typed command line.</summary>
		public static void Command(string line)
		{
			string[] w = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0)
				return;
			string name = w.Length > 1 ? w[1] : "";
			float value;
			KeyCode key;
			try
			{
				switch (w[0])
				{
					case "wait": if (Number(w, 1, out value)) EngineHost.Run(value); break;
					case "click": Click(name); break;
					case "hold": if (Number(w, 2, out value)) Hold(name, value); break;
					case "key":
						if (!Enum.TryParse(name, out key))
							EngineHost.Output("error: unknown key " + name);
						else
						{
							EngineHost.PressKey(key);
							EngineHost.Frame();
						}
						break;
					case "tilt": if (Number(w, 1, out value)) EngineHost.Acceleration = new Vector3(value, 0f, 0f); break;
					case "screen": Screen(); break;
					case "prefs": foreach (string l in EngineHost.PrefsLines) EngineHost.Output(l); break;
					default: EngineHost.Output("error: unknown command " + w[0]); break;
				}
			}
			catch (Exception e)
			{
				// As the engine does with an exception in a handler: log it and go on.
				Debug.LogError(e.GetType().Name + ": " + e.Message + " " + (e.StackTrace ?? "").Trim().Split('\n')[0].Trim());
			}
		}

		static bool Number(string[] w, int i, out float value)
		{
			value = 0f;
			if (i < w.Length && float.TryParse(w[i], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				return true;
			EngineHost.Output("error: a number is expected: " + string.Join(" ", w));
			return false;
		}

		/// <summary>The active object named NAME (NAME#k: the k-th of that name) holding a component T, or null.</summary>
		static T Find<T>(string name) where T : Component
		{
			string[] parts = name.Split('#');
			int k = 1;
			if (parts.Length > 1)
				int.TryParse(parts[1], out k);
			return Active().Where(g => g.name == parts[0] && OnScreen(g)).Select(g => g.GetComponent<T>()).Where(c => c != null).Skip(k - 1).FirstOrDefault();
		}

		static IEnumerable<GameObject> Active()
		{
			return EngineHost.LiveObjects.Where(g => g != null && g.activeInHierarchy).ToList();
		}

		/// <summary>A toggle, a button, or an input zone (through its button).</summary>
		static void Click(string name)
		{
			UIStateToggleBtn toggle = Find<UIStateToggleBtn>(name);
			UIButton button = toggle == null ? Find<UIButton>(name) : null;
			if (toggle != null)
				toggle.Tap();
			else if (button != null)
				button.Tap();
			else
				EngineHost.Output("error: no active button named " + name);
		}

		static void Hold(string name, float seconds)
		{
			UIButton button = Find<UIButton>(name);
			if (button == null)
			{
				EngineHost.Output("error: no active button named " + name);
				return;
			}
			button.SetPressed(true);
			EngineHost.Run(seconds);
			button.SetPressed(false);
		}

		/// <summary>Not inside a panel that is dismissed (off the screen).</summary>
		static bool OnScreen(GameObject g)
		{
			for (Transform t = g.transform; t != null; t = t.parent)
			{
				UIPanelBase panel = t.GetComponent<UIPanelBase>();
				if (panel != null && !panel.IsShown)
					return false;
			}
			return true;
		}

		/// <summary>The loaded scene, then each visible text: SpriteTexts, button and toggle labels, progress bars.</summary>
		static void Screen()
		{
			EngineHost.Output("scene " + Application.loadedLevel);
			foreach (GameObject g in Active().Where(OnScreen))
			{
				UIButton b = g.GetComponent<UIButton>();
				UIStateToggleBtn t = g.GetComponent<UIStateToggleBtn>();
				UIProgressBar p = g.GetComponent<UIProgressBar>();
				SpriteText s = g.GetComponent<SpriteText>();
				string text = b != null ? (b.IsHidden() ? null : b.Text)
					: t != null ? (t.IsHidden() ? null : (t.Text + " [state " + t.StateNum + "]").Trim())
					: p != null ? (p.IsHidden() ? null : p.Value.ToString("0.00"))
					: s != null && !s.IsHidden() ? s.Text : null;
				if (text != null)
					EngineHost.Output(g.name + ": " + text);
			}
		}
	}
}
