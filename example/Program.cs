using System;
using System.Globalization;
using System.Linq;
using Mimenia.SDK.GUI;
using UnityEngine;

/// The start: builds the scene, loads the save named on the command line and runs frames as standard input says.
static class Program
{
	static void Main(string[] args)
	{
		Scene.Build(args.Length > 0 ? args[0] : "save.json");
		Host.Run(1);
		foreach (var (name, at) in Scene.Points)
		{
			var s = Camera.main.WorldToScreenPoint(at);
			Console.WriteLine($"{name} at {s.x:0} {s.y:0}");
		}
		Console.WriteLine("commands: tap X Y | wait S | quit");
		for (string line; (line = Console.ReadLine()) != null;)
		{
			var w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			float F(int i) => float.Parse(w[i], CultureInfo.InvariantCulture);
			if (w.Length == 0) continue;
			if (w[0] == "quit") break;
			if (w[0] == "tap" && w.Length == 3)
			{
				Input.Tap(F(1), F(2));
				Host.Run(0.1f);
			}
			else if (w[0] == "wait" && w.Length == 2) Host.Run(F(1));
			else Console.WriteLine("commands: tap X Y | wait S | quit");
			Console.WriteLine("windows: " + string.Join(", ", WindowBase.Opened.Select(x => x.GetType().Name)));
		}
	}
}
