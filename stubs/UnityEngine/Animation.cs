// Stand-in for the Unity engine (UnityEngine): plain, so the game's scripts run outside Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	/// A clip: its length, how it wraps and the events it sends to its object.
	public class AnimationClip : Object
	{
		public float length = 1;
		public WrapMode wrapMode;
		readonly List<AnimationEvent> ev = new();
		public AnimationEvent[] events => ev.ToArray();
		public void AddEvent(AnimationEvent e) => ev.Add(e);
	}

	public class AnimationEvent
	{
		public float time;
		public string functionName;
	}

	/// The states an Animator can be in: one clip (name and length) per state, added by the scene.
	public class RuntimeAnimatorController : Object
	{
		readonly List<AnimationClip> clips = new();
		public AnimationClip[] animationClips => clips.ToArray();
		public void AddState(string name, float length = 1) => clips.Add(new AnimationClip { name = name, length = length });
	}

	public struct AnimatorStateInfo
	{
		public int shortNameHash, fullPathHash;
		public float length, normalizedTime;
		public bool IsName(string n) { var h = Animator.StringToHash(n); return h == shortNameHash || h == fullPathHash; }
	}

	/// Holds the current state, its time and the parameters; draws nothing.
	public class Animator : Behaviour
	{
		public RuntimeAnimatorController runtimeAnimatorController;
		public float speed = 1;
		[NonSerialized] Dictionary<int, float> p = new(), lens = new();
		[NonSerialized] int state;
		[NonSerialized] float t;

		public static int StringToHash(string s)
		{
			uint h = 2166136261;
			foreach (var c in s) h = (h ^ c) * 16777619;
			return (int)h;
		}

		/// Host side: the length in seconds of a state on this animator.
		public void SetStateLength(string name, float seconds) => lens[StringToHash(name)] = seconds;
		float Len(int h)
		{
			if (lens.TryGetValue(h, out var l)) return l;
			var c = runtimeAnimatorController?.animationClips.FirstOrDefault(x => StringToHash(x.name) == h);
			return c != null ? c.length : 1;
		}
		public bool HasState(int layer, int hash) => runtimeAnimatorController != null && runtimeAnimatorController.animationClips.Any(c => StringToHash(c.name) == hash);

		public void Play(int hash, int layer = -1, float normalizedTime = 0) { state = hash; t = normalizedTime * Len(hash); }
		public void Play(string n, int layer = -1, float normalizedTime = 0) => Play(StringToHash(n), layer, normalizedTime);
		public void CrossFade(string n, float d, int layer = -1, float normalizedTime = 0) => Play(n, layer, normalizedTime);
		public void CrossFade(int hash, float d, int layer = -1, float normalizedTime = 0) => Play(hash, layer, normalizedTime);
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) => new()
		{
			shortNameHash = state, fullPathHash = state, length = Len(state), normalizedTime = t / Len(state)
		};

		float P(string n) => p.TryGetValue(StringToHash(n), out var v) ? v : 0;
		public bool GetBool(string n) => P(n) != 0;
		public void SetBool(string n, bool v) => p[StringToHash(n)] = v ? 1 : 0;
		public void SetTrigger(string n) => SetBool(n, true);
		public void ResetTrigger(string n) => SetBool(n, false);

		void OnEnable()
		{
			if (state == 0 && runtimeAnimatorController?.animationClips.FirstOrDefault() is { } c) Play(c.name);
		}
		void Update() => t += Time.deltaTime * speed;
	}

	[Serializable]
	public class AnimationState
	{
		public string name;
		public AnimationClip clip;
		public float time, speed = 1;
		public bool enabled;
		public float length => clip.length;
	}

	/// Legacy animation: plays named clips for their length, sending their events.
	public class Animation : Behaviour, IEnumerable
	{
		public AnimationClip clip;
		public bool playAutomatically = true;
		List<AnimationState> S = new();

		public void AddClip(AnimationClip c, string name)
		{
			S.Add(new AnimationState { name = name, clip = c });
			if (clip == null) clip = c;
		}
		public AnimationState this[string n] => S.Find(s => s.name == n);
		public IEnumerator GetEnumerator() => S.GetEnumerator();
		public bool isPlaying => S.Exists(s => s.enabled);
		public bool Play() => clip != null && Play(S.Find(s => s.clip == clip)?.name);
		public bool Play(string n)
		{
			var s = this[n];
			if (s == null || !isActiveAndEnabled) return false;
			Stop();
			s.enabled = true;
			return true;
		}
		public void Stop() { foreach (var s in S) { s.enabled = false; s.time = 0; } }
		void Start() { if (playAutomatically) Play(); }
		void Update()
		{
			foreach (var s in S.FindAll(s => s.enabled))
			{
				float a = s.time, b = s.time += Time.deltaTime * s.speed;
				foreach (var e in s.clip.events)
					if (e.time >= a && (e.time < b || b >= s.length)) SendMessage(e.functionName);
				if (b < s.length) continue;
				if (s.clip.wrapMode == WrapMode.Loop) s.time %= s.length;
				else if (s.clip.wrapMode != WrapMode.ClampForever) { s.enabled = false; s.time = 0; }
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
		public int length => keys.Length;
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
		public static AnimationCurve Linear(float t0, float v0, float t1, float v1)
		{
			var m = t1 == t0 ? 0 : (v1 - v0) / (t1 - t0);
			return new(new Keyframe(t0, v0, 0, m), new Keyframe(t1, v1, m, 0));
		}
	}
}
