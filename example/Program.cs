// The example host: starts the game, then reads typed commands from standard input until its end or a quit.
using System;
using UnityEngine;

namespace Example
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			Game.Start(args);
			string line;
			while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
				Game.Command(line);
		}
	}
}
