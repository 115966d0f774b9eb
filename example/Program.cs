using System;
using System.Globalization;
using System.Linq;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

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
		Console.WriteLine("commands: tap X Y | drag X1 Y1 X2 Y2 | wait S | quit");
		Buttons();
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
			else if (w[0] == "drag" && w.Length == 5)
			{
				Vector3 a = new(F(1), F(2)), b = new(F(3), F(4));
				Input.mousePosition = a;
				Input.SetButton(true);
				for (int i = 1; i <= 10; i++)
				{
					Host.Frame();
					Input.mousePosition = Vector3.Lerp(a, b, i / 10f);
				}
				Input.SetButton(false);
				Host.Run(0.1f);
			}
			else if (w[0] == "wait" && w.Length == 2) Host.Run(F(1));
			else Console.WriteLine("commands: tap X Y | drag X1 Y1 X2 Y2 | wait S | quit");
			Buttons();
		}
		Host.Pause(true); // the player leaves: the game goes to the background and saves
	}

	/// The open windows and map dialogs with their texts (but the buttons'), then the buttons (and other click handlers with a graphic to hit) of the HUD, of each open window and of each map dialog, with their caption and screen point.
	static void Buttons()
	{
		Console.WriteLine("windows: " + string.Join(", ", WindowBase.Opened.Select(x => x.GetType().Name)));
		var dialogs = Object.FindObjectsOfType<BubbleDialog>();
		foreach (var w in WindowBase.Opened.Concat<Component>(dialogs))
		{
			var texts = w.GetComponentsInChildren<Text>().Where(t => t.text != "" && !t.GetComponentInParent<Button>()).Select(t => t.text);
			Console.WriteLine($"{(w is BubbleDialog ? "dialog" : w.GetType().Name)} says: {string.Join(" | ", texts)}");
		}
		var roots = WindowBase.Opened.Prepend<Component>(UIMainInterface.MainInterface).Concat(dialogs);
		foreach (var root in roots)
			foreach (var b in root.GetComponentsInChildren<IPointerClickHandler>().Cast<Component>())
			{
				if (b == root || b.GetComponentInParent<WindowBackground>() || !b.GetComponentInChildren<Graphic>()) continue;
				var text = b.GetComponentInChildren<Text>()?.text;
				var world = b.GetComponentInParent<Canvas>().renderMode == RenderMode.WorldSpace;
				var s = RectTransformUtility.WorldToScreenPoint(world ? Camera.main : null, b.transform.position);
				var off = b is Button { interactable: false } ? " (disabled)" : "";
				Console.WriteLine($"{(root is BubbleDialog ? "dialog" : root.GetType().Name)}: {(string.IsNullOrEmpty(text) ? b.name : text)} at {s.x:0} {s.y:0}{off}");
			}
	}
}
