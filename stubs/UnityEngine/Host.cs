// Stand-in for the Unity engine (UnityEngine): plain, so the game's scripts run outside Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace UnityEngine
{
	/// Runs the continuations of awaited tasks in the frame loop, as Unity's main-thread context does.
	sealed class Loop : SynchronizationContext
	{
		internal static readonly Loop I = new Loop();
		readonly System.Collections.Concurrent.ConcurrentQueue<(SendOrPostCallback, object)> q = new();
		public override void Post(SendOrPostCallback d, object s) => q.Enqueue((d, s));
		internal void Clear() => q.Clear();
		internal void Run()
		{
			for (int n = q.Count; n > 0 && q.TryDequeue(out var w); n--)
				try { w.Item1(w.Item2); } catch (Exception x) { Debug.LogException(x); }
		}
	}

	/// The frame loop: what the engine does each frame, driven by the example and the tests.
	public static class Host
	{
		static bool started;

		/// Runs every [RuntimeInitializeOnLoadMethod] of the loaded assemblies once per process, as a play session does.
		public static void Start()
		{
			SynchronizationContext.SetSynchronizationContext(Loop.I);
			if (started) return;
			started = true;
			var all = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToList();
			foreach (var n in all.SelectMany(a => a.GetReferencedAssemblies()).ToList())
				try { all.Add(Assembly.Load(n)); } catch (IOException) { }
			var ms = from a in all.Distinct()
					 where a.GetReferencedAssemblies().Any(n => n.Name == "Stubs")
					 from t in a.GetTypes()
					 from m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					 where m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute))
					 select m;
			foreach (var m in ms.ToList())
				try { m.Invoke(null, null); }
				catch (TargetInvocationException x) { Debug.LogException(x.InnerException); }
		}

		public static void Frame(float dt = 1 / 30f)
		{
			Start();
			Doom();
			Time.Advance(dt);
			Input.Step();
			var bs = Live();
			foreach (var b in bs) if (Ok(b) && !b.started) { b.started = true; Msg.Call(b, "Start"); }
			foreach (var b in bs) if (Ok(b) && b.started) Msg.Call(b, "Update");
			Loop.I.Run();
			Co.Tick();
			foreach (var b in Live()) if (Ok(b) && b.started) Msg.Call(b, "LateUpdate");
			Doom();
		}

		// Objects destroyed between frames (while the host builds the scene) go before the next frame starts.
		static void Doom()
		{
			foreach (var d in Object.doomed.ToArray())
				if (d.t <= Time.time) { Object.doomed.Remove(d); if (d.o) d.o.Kill(); }
		}

		public static void Run(float seconds, float dt = 1 / 30f)
		{
			for (int i = (int)Math.Ceiling(seconds / dt - 1e-3); i > 0; i--) Frame(dt);
		}

		/// Destroys every object at once and forgets the frame loop's state (between tests).
		public static void Reset()
		{
			foreach (var g in GameObject.all.ToArray()) if (g.transform.parent == null) g.Kill();
			GameObject.all.Clear();
			Co.all.Clear();
			Object.doomed.Clear();
			Time.Zero();
			Input.Clear();
			PlayerPrefs.d = null;
			Application.isPlaying = true;
			Loop.I.Clear();
		}

		/// Sends OnApplicationPause(paused) and OnApplicationFocus(!paused) to every active behaviour.
		public static void Pause(bool paused)
		{
			foreach (var b in Live()) if (Ok(b)) { Msg.Call(b, "OnApplicationPause", paused); Msg.Call(b, "OnApplicationFocus", !paused); }
		}

		static Behaviour[] Live() => GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.comps).OfType<Behaviour>().ToArray();
		static bool Ok(Behaviour b) => !b.dead && b.isActiveAndEnabled;
	}

	public sealed class WaitForSeconds { internal float t; public WaitForSeconds(float s) => t = s; }

	/// A running coroutine: its owner, its enumerator and what it waits for.
	public sealed class Coroutine
	{
		internal MonoBehaviour owner;
		internal IEnumerator e;
		internal string method;
		internal object w;
		internal float until;
		internal int f;
		internal bool done;
	}

	static class Co
	{
		internal static readonly List<Coroutine> all = new();
		internal static Coroutine Start(MonoBehaviour o, IEnumerator e, string m)
		{
			var c = new Coroutine { owner = o, e = e, method = m };
			all.Add(c);
			Step(c);
			return c;
		}
		internal static void Stop(Func<Coroutine, bool> p) { foreach (var c in all.Where(p).ToArray()) { c.done = true; all.Remove(c); } }
		internal static void StopAll(Behaviour o) => Stop(c => c.owner == (object)o);

		static void Step(Coroutine c)
		{
			bool more;
			try { more = c.e.MoveNext(); }
			catch (Exception x) { Debug.LogException(x); more = false; }
			if (c.done) return;
			if (!more) { c.done = true; all.Remove(c); return; }
			c.f = Time.frameCount;
			c.w = c.e.Current;
			if (c.w is IEnumerator n) c.w = Start(c.owner, n, null);
			if (c.w is WaitForSeconds s) c.until = Time.time + s.t;
		}

		static bool Ready(Coroutine c) => c.w switch
		{
			_ when c.f == Time.frameCount => false,
			WaitForSeconds => Time.time >= c.until,
			Coroutine n => n.done,
			WWW w => w.isDone,
			_ => true
		};

		internal static void Tick()
		{
			foreach (var c in all.ToArray())
				if (c.owner.dead) Stop(x => x == c);
				else if (!c.done && Ready(c)) Step(c);
		}
	}

	public static class Time
	{
		static double t; // kept as a double, so that long runs of small steps add up
		public static float time => (float)t;
		public static float deltaTime { get; private set; }
		public static int frameCount { get; private set; }
		internal static void Advance(float dt)
		{
			t += deltaTime = dt;
			frameCount++;
		}
		internal static void Zero() { t = deltaTime = 0; frameCount = 0; }
	}

	/// The mouse; the host presses it (SetButton, Tap) and each Frame turns that into edges.
	public static class Input
	{
		static readonly Queue<(bool p, Vector3? at)> q = new();
		static bool cur, down, up;
		public static Vector3 mousePosition { get; set; }
		/// <summary>
		/// Only button 0 is modelled; buttons 1 and 2, which Unity reports, always read false.
		/// </summary>
		public static bool GetMouseButton(int b) => b == 0 && cur;
		public static bool GetMouseButtonDown(int b) => b == 0 && down;
		public static bool GetMouseButtonUp(int b) => b == 0 && up;

		public static void SetButton(bool pressed) => q.Enqueue((pressed, null));
		public static void Tap(float x, float y) { q.Enqueue((true, new Vector3(x, y))); q.Enqueue((false, null)); }
		internal static void Step()
		{
			var w = cur;
			if (q.Count > 0) { var (p, at) = q.Dequeue(); cur = p; if (at != null) mousePosition = at.Value; }
			down = cur && !w;
			up = !cur && w;
		}
		internal static void Clear() { q.Clear(); cur = down = up = false; mousePosition = default; }
	}

	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Debug
	{
		public static void Log(object m, Object c = null) => Put(m, LogType.Log);
		public static void LogWarning(object m, Object c = null) => Put(m, LogType.Warning);
		public static void LogError(object m, Object c = null) => Put(m, LogType.Error);
		public static void LogFormat(string f, params object[] a) => Put(string.Format(f, a), LogType.Log);
		public static void LogException(Exception e) => Put(e.GetType().Name + ": " + e.Message, LogType.Exception, e.StackTrace, e);
		static void Put(object m, LogType t, string st = "", Exception e = null)
		{
			var s = m?.ToString() ?? "Null";
			Console.WriteLine(t == LogType.Log ? s : t + ": " + (e?.ToString() ?? s));
			Application.Raise(s, st ?? "", t);
		}
	}

	public enum RuntimePlatform { OSXPlayer = 1, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, tvOS = 31 }
	public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork = 2 }
	public enum SystemLanguage { English = 10 }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		internal static void Raise(string c, string s, LogType t) => logMessageReceived?.Invoke(c, s, t);
		/// <summary>
		/// Settable here so a test can stop play or cut the network; in Unity, isPlaying and
		/// internetReachability are read-only.
		/// </summary>
		public static bool isPlaying { get; set; } = true;
		/// <summary>
		/// Fixed at LinuxPlayer whatever the machine, whereas Unity reports the platform the player
		/// runs on.
		/// </summary>
		public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static string identifier { get; } = "local." + (Assembly.GetEntryAssembly()?.GetName().Name ?? "game").ToLowerInvariant();
		public static SystemLanguage systemLanguage => SystemLanguage.English;
		static string pdp;
		/// <summary>
		/// Unity's persistentDataPath is read-only; here a test may point it at another folder.
		/// </summary>
		public static string persistentDataPath { get => Dir(pdp ?? Path.Combine(AppContext.BaseDirectory, "persistent")); set => pdp = value; }
		static string Dir(string p) { Directory.CreateDirectory(p); return p; }
		/// <summary>
		/// Records the link instead of opening it.
		/// </summary>
		public static void OpenURL(string url) => NativeDevice.OpenedUrls.Add(url);
		public static event Action quitting;
		public static void Quit() => quitting?.Invoke();
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed at 1280 by 720, whereas Unity reports the current window or display size.
		/// </summary>
		public static int width { get; } = 1280;
		public static int height { get; } = 720;
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier { get; } = Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName))).ToLowerInvariant();
	}

	/// Saved settings (strings): kept in memory, written as JSON to persistentDataPath/PlayerPrefs.json by Save.
	public static class PlayerPrefs
	{
		internal static Dictionary<string, string> d;
		static string F => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
		static Dictionary<string, string> D => d ??= File.Exists(F) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(F)) : new();
		public static string GetString(string k, string v = "") => D.TryGetValue(k, out var r) ? r : v;
		public static void SetString(string k, string v) => D[k] = v;
		public static bool HasKey(string k) => D.ContainsKey(k);
		public static void DeleteKey(string k) => D.Remove(k);
		public static void Save() => File.WriteAllText(F, JsonSerializer.Serialize(D));
	}

	/// Text read from the output's Resources folder.
	public class TextAsset : Object
	{
		public string text { get; internal init; }
	}

	public static class Resources
	{
		/// The TextAsset of Resources/<path>.json; null when there is none.
		public static T Load<T>(string path) where T : Object
		{
			var f = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
			// Only .json files are found, and only as TextAsset. Any other T gives null even when
			// the file exists, while Unity loads every asset type and text assets with other
			// extensions too.
			return File.Exists(f) ? new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(f) } as T : null;
		}
	}
}
