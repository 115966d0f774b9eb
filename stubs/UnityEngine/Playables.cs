// Stand-in for the Unity engine (UnityEngine.Playables, the Director module): plain, so the game's scripts run outside Unity.
using System.Collections.Generic;

namespace UnityEngine.Playables
{
	public enum DirectorWrapMode { Hold }

	/// One output of a timeline: the track (sourceObject) that a director binds to a scene object.
	public struct PlayableBinding
	{
		public Object sourceObject;
	}

	/// A timeline: its length and its outputs, set by the scene.
	public class PlayableAsset : ScriptableObject
	{
		public double duration;
		public readonly List<PlayableBinding> bindings = new();
		public IEnumerable<PlayableBinding> outputs => bindings;
	}

	/// Plays a timeline: its time advances in the frame loop while playing; bindings are kept.
	public class PlayableDirector : Behaviour
	{
		public PlayableAsset playableAsset;
		public DirectorWrapMode extrapolationMode = DirectorWrapMode.Hold;
		public bool playOnAwake = true;
		public double time;
		[SerializeField] List<Object> keys = new(), values = new();
		public double duration => playableAsset ? playableAsset.duration : 0;
		public bool playing { get; private set; }

		public Object GetGenericBinding(Object key) { var i = keys.IndexOf(key); return i < 0 ? null : values[i]; }
		public void SetGenericBinding(Object key, Object value)
		{
			var i = keys.IndexOf(key);
			if (i < 0) { keys.Add(key); values.Add(value); }
			else values[i] = value;
		}
		public void Play() => playing = true;
		public void Stop() { playing = false; time = 0; }

		void Awake() { if (playOnAwake && playableAsset) Play(); }
		/// Holds at the end (the one extrapolation mode here).
		void Update() { if (playing && (time += Time.deltaTime) > duration) time = duration; }
	}
}
