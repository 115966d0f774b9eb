// Stand-in for the Unity engine (UnityEngine): plain, so the game's scripts run outside Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// A clip: its length and the events it sends to its object.
	public class AnimationClip : Object
	{
		public float length = 1;
		internal readonly List<AnimationEvent> events = new();
		public void AddEvent(AnimationEvent e) => events.Add(e);
	}

	public class AnimationEvent
	{
		public float time;
		public string functionName;
	}

	public class RuntimeAnimatorController : Object { }

	public struct AnimatorStateInfo
	{
		internal int hash;
		public float length;
		public bool IsName(string n) => Animator.StringToHash(n) == hash;
	}

	/// Holds the current state and the parameters; its states are those the host gave a length; draws nothing.
	public class Animator : Behaviour
	{
		public RuntimeAnimatorController runtimeAnimatorController;
		[NonSerialized] Dictionary<int, float> parameters = new(), lens = new();
		[NonSerialized] int state;

		public static int StringToHash(string s)
		{
			uint h = 2166136261;
			foreach (var c in s) h = (h ^ c) * 16777619;
			return (int)h;
		}

		/// Host side: adds a state to this animator, with its length in seconds (a state not given one lasts 1 s).
		public void SetStateLength(string name, float seconds) => lens[StringToHash(name)] = seconds;
		public bool HasState(int layer, int hash) => lens.ContainsKey(hash);

		public void Play(int hash, int layer = -1, float normalizedTime = 0) => state = hash;
		public void Play(string n, int layer = -1, float normalizedTime = 0) => state = StringToHash(n);
		public void CrossFade(string n, float d, int layer = -1, float normalizedTime = 0) => state = StringToHash(n);
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) => new() { hash = state, length = lens.TryGetValue(state, out var l) ? l : 1 };

		float Parameter(string n) => parameters.TryGetValue(StringToHash(n), out var v) ? v : 0;
		public bool GetBool(string n) => Parameter(n) != 0;
		public void SetBool(string n, bool v) => parameters[StringToHash(n)] = v ? 1 : 0;
		public void SetTrigger(string n) => SetBool(n, true);
	}

	[Serializable]
	class AnimationState
	{
		public string name;
		public AnimationClip clip;
		public float time;
		public bool enabled;
	}

	/// Legacy animation: plays named clips for their length, sending their events.
	public class Animation : Behaviour
	{
		public bool playAutomatically = true;
		List<AnimationState> states = new();

		public void AddClip(AnimationClip c, string name) => states.Add(new AnimationState { name = name, clip = c });
		public bool isPlaying => states.Exists(s => s.enabled);
		public bool Play() => states.Count > 0 && Play(states[0].name);
		public bool Play(string n)
		{
			var s = states.Find(s => s.name == n);
			if (s == null || !isActiveAndEnabled) return false;
			Stop();
			s.enabled = true;
			return true;
		}
		public void Stop() { foreach (var s in states) { s.enabled = false; s.time = 0; } }
		void Start() { if (playAutomatically) Play(); }
		void Update()
		{
			foreach (var s in states.FindAll(s => s.enabled))
			{
				float a = s.time, b = s.time += Time.deltaTime, l = s.clip.length;
				foreach (var e in s.clip.events)
					if (e.time >= a && (e.time < b || b >= l)) SendMessage(e.functionName);
				if (b >= l) { s.enabled = false; s.time = 0; }
			}
		}
	}

	[Serializable]
	public struct Keyframe
	{
		public float time, value, inTangent, outTangent;
		public Keyframe(float t, float v, float i = 0, float o = 0) { time = t; value = v; inTangent = i; outTangent = o; }
	}

	/// Keys joined by Hermite segments through their tangents.
	[Serializable]
	public class AnimationCurve
	{
		public Keyframe[] keys;
		public AnimationCurve() => keys = new Keyframe[0];
		public AnimationCurve(params Keyframe[] k) => keys = k;
		public float Evaluate(float t)
		{
			if (keys.Length == 0) return 0;
			if (t <= keys[0].time) return keys[0].value;
			var i = Array.FindIndex(keys, k => k.time >= t);
			if (i < 0) return keys[^1].value;
			Keyframe a = keys[i - 1], b = keys[i];
			float d = b.time - a.time, s = (t - a.time) / d, s2 = s * s, s3 = s2 * s;
			return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * d * a.outTangent + (3 * s2 - 2 * s3) * b.value + (s3 - s2) * d * b.inTangent;
		}
	}
}
