using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Facebook.Unity;
using GoogleMobileAds.Api;
using Mimenia.SDK;
using Mimenia.SDK.BannerRouter;
using Mimenia.SDK.Entities;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Quests;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// A test on a fresh scene with its own data folder (Dir); what the game logs is kept in Logs, errors and exceptions also in Errors.
public abstract class GameTest : IDisposable
{
	protected readonly string Dir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
	protected readonly List<string> Logs = new List<string>(), Errors = new List<string>();
	protected string SavePath => Path.Combine(Dir, "save.json");

	protected GameTest()
	{
		Directory.CreateDirectory(Dir);
		Application.persistentDataPath = Dir;
		Reset();
		Application.logMessageReceived += Log;
	}

	void Log(string text, string stack, LogType type)
	{
		Logs.Add(text);
		if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert) Errors.Add(text + "\n" + stack);
	}

	static FieldInfo Static(Type t, string name) => t.GetField(name, BindingFlags.NonPublic | BindingFlags.Static);

	/// Destroys the scene and puts back what the game and the stand-ins keep in statics, as a new play session would.
	protected static void Reset()
	{
		// The router's events go first: its flush when disabled would reach the next test's server.
		var router = typeof(BannerRouter);
		foreach (var f in new[] { "_installState", "_events" }) ((IDictionary)Static(router, f).GetValue(null)).Clear();
		Static(router, "_timer").SetValue(null, float.MaxValue);
		BannerRouter.Updated = null;
		Scene.Server?.Stop();
		Scene.Server = null;
		Host.Reset();
		EntityCustomer.Customers.Clear();
		Vehicle.OnVehicleSent = null;
		// The load handlers and the offers' save section of destroyed objects (never unsubscribed) would run at the next load.
		foreach (var e in new[] { "OnLoaded", "OnAfterLoaded" }) Static(typeof(Player), e).SetValue(null, null);
		((IDictionary)Static(typeof(PlayerData), "sections").GetValue(null)).Remove("offers");
		typeof(SpecialOffers).GetProperty("Offer").SetValue(null, null);
		if (RewardBasedVideoAd.Instance.IsLoaded()) RewardBasedVideoAd.Instance.Show();
		UIEventManager.IsUIHidden = false;
		NativeDevice.InstalledPackages.Clear();
		NativeDevice.OpenedUrls.Clear();
		StoreStandIn.Paying = false;
		FacebookStandIn.Paying = false;
	}

	/// The camera, the GUI, the player and what build adds, a frame (their Start), then the save (written first when given) loaded and a frame.
	protected Player Start(string save = null, Action build = null)
	{
		Host.Start();
		Scene.Camera();
		Scene.Gui();
		var p = Scene.Player();
		build?.Invoke();
		Host.Frame();
		if (save != null) File.WriteAllText(SavePath, save);
		Scene.Load(SavePath);
		Host.Frame();
		return p;
	}

	/// Saves, edits the file (when asked), then starts again from it.
	protected Player Reload(Action build, Func<string, string> edit = null)
	{
		Player.Save(true, false);
		if (edit != null) File.WriteAllText(SavePath, edit(File.ReadAllText(SavePath)));
		Reset();
		return Start(null, build);
	}

	/// A new game with the storage at the origin and the desk (without the port's boxes) beside it.
	protected EntityBase[] World()
	{
		EntityBase[] e = null;
		Start(null, () => e = new[] { Scene.Storage(Vector3.zero), Scene.Desk(new Vector3(6, 0, 0), false) });
		return e;
	}

	protected static void Frames(float seconds) => Host.Run(seconds);

	/// Frames of 10 ms with short real sleeps until the condition holds (10 s at most), then lets replies land.
	protected static void Wait(Func<bool> until)
	{
		for (var w = Stopwatch.StartNew(); !until() && w.ElapsedMilliseconds < 10000;)
		{
			Host.Frame(0.01f);
			Thread.Sleep(5);
		}
		Thread.Sleep(50);
		Host.Frame(0.01f);
	}

	/// A touch at the screen point of the world point, then three frames.
	protected static void Tap(Vector3 world)
	{
		var p = Camera.main.WorldToScreenPoint(world);
		Input.Tap(p.x, p.y);
		for (int i = 0; i < 3; i++) Host.Frame();
	}

	protected static void Give(Player p, int id, int n) => p.Items.AddItem(id, n, null, default, default);

	/// Gives the player the quest's needs and loads them onto the boat.
	protected static void Fill(Player p, Quest q)
	{
		for (int i = 0; i < q.Needs.Count; i++)
		{
			Give(p, q.Needs[i].id, q.Needs[i].Count);
			p.BoatQuests.LoadCargo(q, i);
		}
	}

	protected static bool Anim(EntityBase e, string s) => e.ViewGameObject.GetComponentInChildren<Animator>().GetCurrentAnimatorStateInfo(0).IsName(s);

	public void Dispose()
	{
		Application.logMessageReceived -= Log;
		Reset();
		Directory.Delete(Dir, true);
	}
}
