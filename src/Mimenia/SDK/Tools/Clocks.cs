using System;
using UnityEngine;

namespace Mimenia.SDK.Tools
{
	/// Game time in whole seconds: the UTC unix time when first read plus the seconds the frames have run.
	public static class Clocks
	{
		static long start = -1;
		static Action tick;
		static Ticker ticker;

		public static long time
		{
			get
			{
				if (start < 0) start = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
				return start + (long)Time.time;
			}
		}

		/// Seconds until the next UTC midnight of game time.
		public static long TillDaily => 86400 - time % 86400;

		/// Raised when the game second changes (at most once a frame).
		public static event Action OnTick
		{
			add
			{
				tick += value;
				if (!ticker) ticker = new GameObject("Clocks").AddComponent<Ticker>();
			}
			remove { tick -= value; }
		}

		/// h:mm:ss, or m:ss under an hour.
		public static string SecToTime(long sec) =>
			sec >= 3600 ? $"{sec / 3600}:{sec / 60 % 60:00}:{sec % 60:00}" : $"{sec / 60}:{sec % 60:00}";

		class Ticker : MonoBehaviour
		{
			long last;

			void Update()
			{
				if (last == time) return;
				last = time;
				tick?.Invoke();
			}
		}
	}
}
