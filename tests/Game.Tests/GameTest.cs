using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// A test on a fresh scene with its own data folder (Dir); what the game logs is kept in Logs, errors and exceptions also in Errors.
public abstract class GameTest : IDisposable
{
	protected readonly string Dir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
	protected readonly List<string> Logs = new List<string>(), Errors = new List<string>();

	protected GameTest()
	{
		Directory.CreateDirectory(Dir);
		Scene.Reset(Dir);
		Application.logMessageReceived += Log;
	}

	void Log(string text, string stack, LogType type)
	{
		Logs.Add(text);
		if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert) Errors.Add(text + "\n" + stack);
	}

	protected static void Frames(float seconds) => Host.Run(seconds);

	/// A touch at the screen point of the world point, then three frames.
	protected static void Tap(Vector3 world)
	{
		var p = Camera.main.WorldToScreenPoint(world);
		Input.Tap(p.x, p.y);
		for (int i = 0; i < 3; i++) Host.Frame();
	}

	public void Dispose()
	{
		Application.logMessageReceived -= Log;
		Scene.Reset(null);
		Directory.Delete(Dir, true);
	}
}
