// Stand-in for Cinema Director (CinemaDirector): plain; a cutscene runs for its duration in the frame loop.
using System;
using UnityEngine;

namespace CinemaDirector
{
	public delegate void CutsceneHandler(object sender, CutsceneEventArgs e);

	public class CutsceneEventArgs : EventArgs
	{
	}

	/// Play runs it for Duration seconds of frames, then raises CutsceneFinished; Stop ends it without the event.
	public class Cutscene : MonoBehaviour
	{
		public float Duration;

		bool playing;

		public float RunningTime { get; private set; }

		[field: NonSerialized]
		public event CutsceneHandler CutsceneFinished;

		public void Play()
		{
			playing = true;
		}

		public void Stop()
		{
			playing = false;
			RunningTime = 0f;
		}

		void Update()
		{
			if (!playing)
				return;
			RunningTime += Time.deltaTime;
			if (RunningTime < Duration)
				return;
			Stop();
			CutsceneFinished?.Invoke(this, new CutsceneEventArgs());
		}
	}
}
