/*
 * Google Mobile Ads implementation of the reward-video singleton, with a refilling pool that
 * limits rewarded views. The first component to wake becomes the instance. Start restores the
 * saved pool, initializes the SDK, subscribes to the shared video object and schedules a load five
 * seconds later. A rewarded view, a load failure, a close or leaving the app each goes through
 * HandleShowResult. It reports to the pending callback once, spends a pool slot only on reward,
 * and schedules the next load. Pool state lives in static fields and is written to PlayerPrefs
 * when the app pauses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using GoogleMobileAds.Api;
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Config;
using Mimenia.SDK.Tools;

namespace Mimenia.SDK.Plugins
{
	public class GoogleAdsMimenia : AdsMimenia
	{
		private RewardBasedVideoAd rewardBasedVideo;
		/// <summary>
		/// Static, so only the latest caller's callback is kept; it is cleared after its first
		/// invocation.
		/// </summary>
		private static AdsMimenia.onAdsShowComplete OnAdsShowComplete = null;

		/// <summary>
		/// Clock time of the last cooldown boundary already credited to the pool.
		/// </summary>
		private static long lastShow;

		private static int _currentPoolSize;
		/// <summary>
		/// The getter adds one slot per whole cooldown elapsed since lastShow, capped at PoolSize.
		/// The setter stores the value and moves lastShow to the latest boundary, keeping the
		/// partial interval. Example: cooldown 60, max 3, stored 1, 150 elapsed gives min(1+2, 3) =
		/// 3, and setting that leaves lastShow 30 before now.
		/// </summary>
		private static int currentPoolSize
		{
			get
			{
				var sum = _currentPoolSize + Mathf.FloorToInt((float)(Clocks.time - lastShow) / AdsMimenia.instance.CoolDownTime);
				return Math.Min(sum, AdsMimenia.instance.PoolSize);
			}
			set
			{
				_currentPoolSize = value;
				long diff = (Clocks.time - lastShow) % AdsMimenia.instance.CoolDownTime;
				lastShow = Clocks.time - diff;
			}

		}

		private void Awake()
		{
			// An extra copy removes only its own component, so the first instance stays
			// registered.
			if (AdsMimenia.instance != null)
			{
				Destroy(this);
				return;
			}
			else
			{
				AdsMimenia.instance = this;
			}
		}


		private void Start()
		{
			// Deserialize runs before the load is scheduled so the pool is restored first; it
			// reads PoolSize, which uses Player.Current.
			Deserialize();
			MobileAds.Initialize(BundleManager.GoogleAdsID);			
			SubscribeEvents();
			StartCoroutine(RequestRewardBasedVideo());
		}

		private void OnApplicationPause(bool p)
		{
            // The pool is saved raw; on load the getter re-adds cooldowns elapsed since lastShow.
            if(p) Serialize();
		}

		private void OnDestroy()
		{
			// A copy removed in Awake never subscribed.
			if (rewardBasedVideo != null) unSubscibeEvents();
		}

		private void SubscribeEvents()
		{
			rewardBasedVideo = RewardBasedVideoAd.Instance;
			rewardBasedVideo.OnAdLoaded += HandleRewardBasedVideoLoaded;
			rewardBasedVideo.OnAdFailedToLoad += HandleRewardBasedVideoFailedToLoad;
			rewardBasedVideo.OnAdOpening += HandleRewardBasedVideoOpened;
			rewardBasedVideo.OnAdStarted += HandleRewardBasedVideoStarted;
			rewardBasedVideo.OnAdRewarded += HandleRewardBasedVideoRewarded;
			rewardBasedVideo.OnAdClosed += HandleRewardBasedVideoClosed;
			rewardBasedVideo.OnAdLeavingApplication += HandleRewardBasedVideoLeftApplication;
		}
		private void unSubscibeEvents()
		{
			rewardBasedVideo.OnAdLoaded -= HandleRewardBasedVideoLoaded;
			rewardBasedVideo.OnAdFailedToLoad -= HandleRewardBasedVideoFailedToLoad;
			rewardBasedVideo.OnAdOpening -= HandleRewardBasedVideoOpened;
			rewardBasedVideo.OnAdStarted -= HandleRewardBasedVideoStarted;
			rewardBasedVideo.OnAdRewarded -= HandleRewardBasedVideoRewarded;
			rewardBasedVideo.OnAdClosed -= HandleRewardBasedVideoClosed;
			rewardBasedVideo.OnAdLeavingApplication -= HandleRewardBasedVideoLeftApplication;
		}

		private IEnumerator RequestRewardBasedVideo()
		{
			// Fixed five-second delay before every load, including retries after a failed load.
			yield return new WaitForSeconds(5);
			rewardBasedVideo.LoadAd(CreateAdRequest(), BundleManager.GoogleAdUnitId);
		}

		private AdRequest CreateAdRequest()
		{
			AdRequest.Builder builder = new AdRequest.Builder();
			var keywords = BundleManager.AdsKeywords;
			// Keywords are added from last to first; a null list adds none.
			if (keywords != null)
				for (int i = keywords.Length - 1; i >= 0; i--)
					builder.AddKeyword(keywords[i]);
			return builder.Build();
		}

		protected override bool rewardVideoReady()
		{

			if (instance == null)
              return false;
			if (Player.Current == null)
              return false;
			if (!Player.Active.IsCurrent())
              return false;
			// Rewarded videos are offered only from player level 5.
			if (Player.Current.level < 5)
              return false;
			if (!rewardBasedVideo.IsLoaded())
              return false;
			// Reading the pool here counts cooldown refills without storing them.
			if (currentPoolSize <= 0)
              return false;
			return true;
		}

		protected override void showRewardVideo(onAdsShowComplete pOnAdsShowComplete)
		{
			// If nothing is loaded, the caller gets false at once and a new load is scheduled.
			if (rewardBasedVideo.IsLoaded())
			{
				OnAdsShowComplete = pOnAdsShowComplete;
				rewardBasedVideo.Show();
			}
			else
				HandleShowResult(false);
		}

		private void HandleShowResult(bool isOk)
		{			
			if (isOk)
			{
				// Read-modify-write through the property: the refilled count minus one is stored
				// and lastShow is realigned.
				currentPoolSize--;
			}
			if (OnAdsShowComplete != null) OnAdsShowComplete(isOk);
			// Because the callback is cleared, a Closed event after Rewarded does not report a
			// second time.
			OnAdsShowComplete = null;
			// Cancels any pending load so only one is queued at a time.
			StopAllCoroutines();
			StartCoroutine(RequestRewardBasedVideo());			
		}


		void HandleRewardBasedVideoLoaded(object sender, EventArgs args)
		{
		}

		void HandleRewardBasedVideoFailedToLoad(object sender, AdFailedToLoadEventArgs args)
		{
			// A failed load reports false and retries after the delay, so loading repeats until it
			// succeeds.
			HandleShowResult(false);
		}

		void HandleRewardBasedVideoOpened(object sender, EventArgs args)
		{
		}

		void HandleRewardBasedVideoStarted(object sender, EventArgs args)
		{
		}

		void HandleRewardBasedVideoClosed(object sender, EventArgs args)
		{
			HandleShowResult(false);
		}

		void HandleRewardBasedVideoRewarded(object sender, Reward args)
		{
			HandleShowResult(true);
		}

		void HandleRewardBasedVideoLeftApplication(object sender, EventArgs args)
		{
			HandleShowResult(false);
		}
		private void Serialize()
		{
			var data = new JsonObject();
			data.Add("last", lastShow);
			data.Add("pool", _currentPoolSize);

			PlayerPrefs.SetString("ads", data.ToJson());
			PlayerPrefs.Save();
		}
		private void Deserialize()
		{
			// Defaults are a full pool and a cooldown starting now; they stay when nothing is
			// saved.
			lastShow = Clocks.time;
			_currentPoolSize = PoolSize;
			try
			{
				var str = PlayerPrefs.HasKey("ads") ? PlayerPrefs.GetString("ads") : string.Empty;
				if (!string.IsNullOrEmpty(str))
				{
					var data = JsonObject.FromJson(str);
					if (data != null && data.ContainsKey("last"))
					{
						lastShow = JSONHelper.Get<long>(data, "last", Clocks.time);
					}
					_currentPoolSize = JSONHelper.Get<int>(data, "pool", PoolSize);
				}
			}
			catch
			{ }
			// Self-assignment applies refills earned while the app was closed and realigns
			// lastShow through the getter/setter pair.
			currentPoolSize = currentPoolSize;
		}


	}
}
